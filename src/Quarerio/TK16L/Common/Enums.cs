/*
 * Defines the option sets for a device link: the protocol (Modbus RTU or TK16L) and the serial
 * line settings of speed, data bits, parity, stop bits, flow control, port, power type and line
 * type. Each member carries a SettingsAttribute string label, and most numeric values are fixed
 * explicitly.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK16L.Common
{
    /// <summary>
    /// Тип протокола
    /// </summary>
    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixProtocolType
    {
        /// <summary>
        /// Протокол RTU ModBus
        /// </summary>
        [SettingsAttribute("RTU")]
        Rtu = 1,

        /// <summary>
        /// Протокол TK16L
        /// </summary>
        [SettingsAttribute("TK16L")]
        Tk16L = 2
    }

    /// <summary>
    /// Each value equals its baud rate, so (int)BelrilixSpeed.sp9600 gives 9600. There is no member
    /// with value 0, so default(BelrilixSpeed) is not a named speed.
    /// </summary>
    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixSpeed
    {
        [SettingsAttribute("300")]
        sp300 = 300,
        [SettingsAttribute("600")]
        sp600 = 600,
        [SettingsAttribute("1200")]
        sp1200 = 1200,
        [SettingsAttribute("2400")]
        sp2400 = 2400,
        [SettingsAttribute("4800")]
        sp4800 = 4800,
        [SettingsAttribute("9600")]
        sp9600 = 9600,
        [SettingsAttribute("19200")]
        sp19200 = 19200,
        [SettingsAttribute("38400")]
        sp38400 = 38400,
        [SettingsAttribute("57600")]
        sp57600 = 57600,
        [SettingsAttribute("115200")]
        sp115200 = 115200
    }

    /// <summary>
    /// Each value equals the number of data bits, from 5 to 8. There is no member with value 0, so
    /// the default value is unnamed.
    /// </summary>
    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixDataBits
    {
        [SettingsAttribute("5")]
        db5 = 5,
        [SettingsAttribute("6")]
        db6 = 6,
        [SettingsAttribute("7")]
        db7 = 7,
        [SettingsAttribute("8")]
        db8 = 8
    }

    /// <summary>
    /// Values run from 0 to 4, so the default value is None.
    /// </summary>
    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixParity
    {
        [SettingsAttribute("None")]
        None = 0,
        [SettingsAttribute("Odd")]
        Odd = 1,
        [SettingsAttribute("Even")]
        Even = 2,
        [SettingsAttribute("Mark")]
        Mark = 3,
        [SettingsAttribute("Space")]
        Space = 4
    }

    /// <summary>
    /// OnePointFive is 3 and comes after Two, so ordering by value does not follow the bit count.
    /// </summary>
    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixStopBits
    {
        [SettingsAttribute("None")]
        None = 0,
        [SettingsAttribute("One")]
        One = 1,
        [SettingsAttribute("Two")]
        Two = 2,
        [SettingsAttribute("OnePointFive")]
        OnePointFive = 3
    }

    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixFlowControl
    {
        /// <summary>
        /// The label for None is "Нет", while the other members use English labels.
        /// </summary>
        [SettingsAttribute("Нет")]
        None = 0,
        [SettingsAttribute("Software")]
        Software = 1,
        [SettingsAttribute("Hardware")]
        Hardware = 2
    }

    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum BelrilixComName
    {
        /// <summary>
        /// COM1 and COM2 have values equal to their port numbers, and 0 stands for no port.
        /// </summary>
        [SettingsAttribute("Нет")]
        None = 0,
        [SettingsAttribute("COM1")]
        COM1 = 1,
        [SettingsAttribute("COM2")]
        COM2 = 2
    }

    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum PowerType
    {
        [SettingsAttribute("None")]
        None = 0,
        [SettingsAttribute("Telecontrol")]
        Telecontrol = 1,
        [SettingsAttribute("TMU")]
        TMU = 2,
        [SettingsAttribute("UKTU")]
        UKTU = 3,
    }

    [Serializable]
    [ExcludeObfuscationAttribute]
    public enum SerialLineType
    {
        [SettingsAttribute("None")]
        None = 0,
        [SettingsAttribute("RS485")]
        RS485 = 1,
        [SettingsAttribute("RS232")]
        RS232 = 2,
        /// <summary>
        /// IP485 has no SettingsAttribute label, unlike every other member in these enums.
        /// </summary>
        IP485 = 3,
    }
}
