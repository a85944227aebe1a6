/*
 * Declares shared value sets for the client: callback signatures for showing configuration,
 * exceptions and errors, and enumerations for parameter categories, device kinds, polling modes,
 * TIT modes, energy units, software versions, port kinds and program mode flags. Most members
 * carry a Settings attribute with a text for that member. Several sets fix explicit numbers so
 * that the number itself carries meaning. The energy units are multipliers of 1 and 1000, and
 * ProgramMode is a set of bit flags that Program.Main combines with |= from command-line switches.
 */
using System;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    /// <summary>
    /// Signature with no arguments and no result, used as a plain notification.
    /// </summary>
    public delegate void ShowConfigHandler();
    /// <summary>
    /// Takes the owning form, a context text, the exception and a showMessage flag;
    /// ShowErrorHandler below has the same shape without the exception.
    /// </summary>
    public delegate void ShowExceptionHandler(Form ownerForm, string info, Exception ex, bool showMessage);
    public delegate void ShowErrorHandler(Form ownerForm, string info, bool showMessage);

    #region Enums

    /// <summary>
    /// Категории параметров
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum ItemType
    {
        /// <summary>
        /// None is 0, so an ItemType field that was never assigned reads as None. The later members
        /// take implicit sequential values, so inserting a member renumbers every member after it,
        /// and any data kept as numbers would then map to other categories.
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None,

        /// <summary>
        /// Controller, Administration and JournalUSPD follow None as 1, 2 and 3; the rest continue
        /// the count in declaration order.
        /// </summary>
        [Quarerio.Common.Shared.Settings("Controller")]
        Controller,                
        [Quarerio.Common.Shared.Settings("Administration")]
        Administration,
        [Quarerio.Common.Shared.Settings("JournalUSPD")]
        JournalUSPD,
                
        [Quarerio.Common.Shared.Settings("Energy")]
        Energy,
        [Quarerio.Common.Shared.Settings("PointEnergy")]
        PointEnergy,
        [Quarerio.Common.Shared.Settings("MeterEnergy")]
        MeterEnergy,
        [Quarerio.Common.Shared.Settings("ProfileEnergy")]
        ProfileEnergy,
        [Quarerio.Common.Shared.Settings("DrumsEnergy")]
        DrumsEnergy,
        [Quarerio.Common.Shared.Settings("JournalMeterEnergy")]
        JournalMeterEnergy,
        [Quarerio.Common.Shared.Settings("JournalWorkEnergy")]
        JournalWorkEnergy,

        [Quarerio.Common.Shared.Settings("AdministrationGlobal")]
        AdministrationGlobal,
        [Quarerio.Common.Shared.Settings("Time")]
        Time,
        [Quarerio.Common.Shared.Settings("Network")]
        Network,
        [Quarerio.Common.Shared.Settings("Modem")]
        RadioModem,
        [Quarerio.Common.Shared.Settings("ControllerModem")]
        ControllerModem,
        [Quarerio.Common.Shared.Settings("VirtualPorts")]
        VirtualPorts,
        [Quarerio.Common.Shared.Settings("Modules")]
        Modules,
        [Quarerio.Common.Shared.Settings("UK")]
        UK, 
               
        
        [Quarerio.Common.Shared.Settings("RadioPort")]
        RadioPort,
        [Quarerio.Common.Shared.Settings("DeviceRP")]
        DeviceRP,

        [Quarerio.Common.Shared.Settings("TMDA")]
        TMDA,
        [Quarerio.Common.Shared.Settings("DeviceTMDA")]
        DeviceTMDA,

        [Quarerio.Common.Shared.Settings("Modbus")]
        Modbus,
        [Quarerio.Common.Shared.Settings("DeviceModbus")]
        DeviceModbus,

        [Quarerio.Common.Shared.Settings("Modem")]
        Modem,

        [Quarerio.Common.Shared.Settings("PLC")]
        PLC,
        [Quarerio.Common.Shared.Settings("DevicePLC")]
        DevicePLC,

        [Quarerio.Common.Shared.Settings("MeterPLC")]
        MeterPLC,
        [Quarerio.Common.Shared.Settings("DrumsPLC")]
        DrumsPLC,
        [Quarerio.Common.Shared.Settings("PowerStorePLC")]
        PowerStorePLC,
        [Quarerio.Common.Shared.Settings("TariffStorePLC")]
        TariffStorePLC,
        [Quarerio.Common.Shared.Settings("WorkStorePLC")]
        WorkStorePLC,
        [Quarerio.Common.Shared.Settings("TopologyPLC")]
        TopologyPLC,
        [Quarerio.Common.Shared.Settings("ProfileStorePLC")]
        ProfileStorePLC,
        [Quarerio.Common.Shared.Settings("MeterStorePLC")]
        MeterStorePLC,
        [Quarerio.Common.Shared.Settings("CommandStorePLC")]
        CommandStorePLC,

        [Quarerio.Common.Shared.Settings("PowerStore")]
        PowerStore,
        [Quarerio.Common.Shared.Settings("TariffStore")]
        TariffStore,
        [Quarerio.Common.Shared.Settings("CommandStore")]
        CommandStore,
        
        [Quarerio.Common.Shared.Settings("Script")]
        Script,
        [Quarerio.Common.Shared.Settings("ScriptEditor")]
        ScriptEditor,

        [Quarerio.Common.Shared.Settings("PIKA16")]
        PIKA16,
        [Quarerio.Common.Shared.Settings("DevicePIKA16")]
        DevicePIKA16,

        [Quarerio.Common.Shared.Settings("Discovery")]
        Discovery
    }

    /// <summary>
    /// Тип устройства
    /// </summary>
    [Quarerio.Common.Shared.Settings("Тип устройства")]
    public enum DeviceType
    {        
        /// <summary>
        /// Values are explicit, and E422 is 0, so a DeviceType left at its default reads as E422.
        /// </summary>
        [Quarerio.Common.Shared.Settings("E422/TK16L")]
        E422 = 0,
        /// <summary>
        /// TK16L is 1, and its display text marks it as the old kind; E422's text also names TK16L.
        /// </summary>
        [Quarerio.Common.Shared.Settings("TK16L(старый)")]
        TK16L = 1,
        [Quarerio.Common.Shared.Settings("E-RS422")]
        ERS422 = 2 
    }

    /// <summary>
    /// Типы модемности оборудования
    /// </summary>
    [ExcludeObfuscation]
    public enum TypePoll
    {
        /// <summary>
        /// PeriodPoll is 0, so an unset TypePoll means periodic polling; OnePoll is 1 and
        /// PermanentPoll is 2.
        /// </summary>
        [Quarerio.Common.Shared.Settings("Периодический")]
        PeriodPoll = 0,
        [Quarerio.Common.Shared.Settings("Однократный")]
        OnePoll = 1,
        [Quarerio.Common.Shared.Settings("Постоянный")]
        PermanentPoll = 2
    }

    /// <summary>
    /// Режим работы ТИТ
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum ModeTIT
    {
        /// <summary>
        /// None is 0 and has no Settings text. Of the four modes, only ADC, Voltage and Current
        /// carry a display text, so a list built from those texts leaves None out.
        /// </summary>
        None = 0,
        /// <summary>
        /// АЦП
        /// </summary>
        [Quarerio.Common.Shared.Settings("АЦП")]
        ADC = 1,
        
        /// <summary>
        /// Напряжение
        /// </summary>
        [Quarerio.Common.Shared.Settings("Напряжение")]
        Voltage = 2,

        /// <summary>
        /// Ток
        /// </summary>
        [Quarerio.Common.Shared.Settings("Ток")]
        Current = 3,
    }
    
    /// <summary>
    /// Единицы измерения активной энергии
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum MeasureActiveEnergy
    {
        /// <summary>
        /// 1 Вт•ч.
        /// </summary>
        [Quarerio.Common.Shared.Settings("Вт•ч")]
        WattHour = 1,

        /// <summary> 
        /// 1000 Вт•ч. (1 кВт•ч.)
        /// </summary>
        [Quarerio.Common.Shared.Settings("кВт•ч")]
        KiloWattHour = 1000       
    }

    /// <summary>
    /// Единицы измерения реактивной энергии
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum MeasureReactiveEnergy
    {
        /// <summary>
        /// 1 вар•ч.
        /// </summary>
        [Quarerio.Common.Shared.Settings("вар•ч")]
        VarHour = 1,

        /// <summary> 
        /// 1000 вар•ч. (1 квар•ч.)
        /// </summary>
        [Quarerio.Common.Shared.Settings("квар•ч")]
        KiloVarHour = 1000
    }

    /// <summary>
    /// Each version has a fixed number from 0 to 10, and Unknown is 0, which makes it the default
    /// of an unassigned field. The numbers do not follow product families: E422_1_02 is 10, while
    /// E422_0_02 is 1. A new version takes the next free number, because changing an existing
    /// number would change what stored values mean.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Quarerio.Common.Shared.Settings("Версия программного обеспечения")]
    public enum ProgramVersion
    {
        [Quarerio.Common.Shared.Settings("Неизвестно")]
        Unknown = 0,

        [Quarerio.Common.Shared.Settings("Е-422.0.02")]
        E422_0_02 = 1,

        [Quarerio.Common.Shared.Settings("Е-422.GSM")]
        E422_GSM = 2,
        
        [Quarerio.Common.Shared.Settings("TK16L.10")]
        TK16L_10 = 3,      

		[Quarerio.Common.Shared.Settings("TK16L.11")]
        TK16L_11 = 4,    

        [Quarerio.Common.Shared.Settings("TK16L.14")]
        TK16L_14 = 5,

        [Quarerio.Common.Shared.Settings("TK16L.31")]
        TK16L_31 = 6,

        [Quarerio.Common.Shared.Settings("ТМ.GSM")]
        TM_GSM = 7,

        [Quarerio.Common.Shared.Settings("ТМКЭ.GSM")]
        TMKE_GSM = 8,

        [Quarerio.Common.Shared.Settings("ТККЭ")]
        TKKE = 9,

        /// <summary>
        /// Highest value in the set; the next version added would be 11.
        /// </summary>
        [Quarerio.Common.Shared.Settings("Е-422.1.02")]
        E422_1_02 = 10
    }

    /// <summary>
    /// Values run from 0 to 5, and None is 0, so a freshly created VirtualPortParams has PortType
    /// None until it is set.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum PortType
    {
        /// <summary>
        ///  ПОРТ НЕ ОПРЕДЕЛЕН
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None = 0,
        /// <summary>
        ///  ТЕЛЕМЕХАНИКА 1
        /// </summary>
        [Quarerio.Common.Shared.Settings("TK16L")]
        TK16L = 1,
        /// <summary>
        ///  ТЕЛЕМЕХАНИКА 2
        /// </summary>
        [Quarerio.Common.Shared.Settings("RemoteAdmin")]
        RemoteAdmin = 2,
        /// <summary>
        ///  TELNET
        /// </summary>
        [Quarerio.Common.Shared.Settings("Telnet")]
        Telnet = 3,  
        /// <summary>
        ///  ISP-ASCII - RS-485
        /// </summary>
        [Quarerio.Common.Shared.Settings("RS-485")]
        RS485 = 4,  
        /// <summary>
        ///  ISP-ASCII - RS-232
        /// </summary>
        [Quarerio.Common.Shared.Settings("RS-232")]
        RS232 = 5    
    }

    /// <summary>
    /// Параметры виртуального порта
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public struct VirtualPortParams
    {
        /// <summary>
        /// Kind of service carried on the virtual port; XmlAppParams.AddPortType offers Telnet as
        /// the starting choice.
        /// </summary>
        public PortType PortType;
        /// <summary>
        /// A byte, so the line number is limited to 0..255; XmlAppParams.AddPortLineNumber starts
        /// at 1.
        /// </summary>
        public byte LineNumber;
        /// <summary>
        /// A ushort, so the value is limited to 0..65535; XmlAppParams.AddPortTcpPort starts at
        /// 1234.
        /// </summary>
        public ushort TcpPort;
    }

    /// <summary>
    /// Режим работы программы
    /// </summary>
    [Flags]
    public enum ProgramMode
    {
        /// <summary>
        /// None is 0, so a value with no flags set compares equal to None. Factory (0x01) and
        /// TestRtc (0x02) are separate bits and can be set together: starting with both -factory
        /// and -rtc gives Factory | TestRtc = 0x03. A check for one mode should test its bit, not
        /// compare the whole value with a single member.
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None = 0,

        /// <summary>
        /// Заводской режим
        /// </summary>
        [Quarerio.Common.Shared.Settings("Factory")]
        Factory = 0x01,

        /// <summary>
        /// Проверка синхронізації ЛЧВ
        /// </summary>
        [Quarerio.Common.Shared.Settings("TestRTC")]
        TestRtc = 0x02        
    }
    #endregion    
}
