/*
 * Declares shared signatures and plain data holders for the client. The delegates cover logging,
 * correctness reports, enabling the save action, user state, enabling controls and binding data
 * sources. The structs hold modem signal, connection and VPN state, and there are parameters for
 * turning an ADC reading into a value. StateTU lists the on and off commands. The structs hold
 * fields only and have no behavior.
 */
using System;
using ChannelCommon;
using RemoteAdmin.Client;
using tsetup.RAS_v2;
using Quarerio.Common.Shared;
using System.Windows.Forms;

namespace ClientTK16L
{
    public delegate void LogEventHandler(String message);

    /// <summary>
    /// The sender is passed together with a true/false verdict, so one handler can serve several
    /// sources.
    /// </summary>
    public delegate void CorrectEventHandler(Object sender, Boolean correct);

    public delegate void SaveEnabledHandler(Boolean enabled);

    #region class StateOfModem

    /// <summary>
    /// Сигнал
    /// </summary>
    public struct StateSignal
    {
        /// <summary>
        /// The time stamp is kept as text rather than as System.DateTime, so it is shown as
        /// received and not parsed.
        /// </summary>
        public string DateTime;

        public int SignalLevel; 
    }

    /// <summary>
    /// Состояние соединения
    /// </summary>
    public struct StateConnection
    {
        public string DateTime;

        /// <summary>
        /// Connection kind and status use the RAS enumerations from tsetup.RAS_v2.
        /// </summary>
        public ERasConnectionType ConnectionType;

        public ERasConnectionStatus Status;

        public string IPAddress;

        public string Gateway;
    }
    public struct StateVPN
    {
        public string DateTime;

        

        public ERasConnectionStatus Status;

        public string IPAddress;

        public string Gateway;
    }
    #endregion

    #region class DataModem

    [Serializable]
    [ExcludeObfuscation]
    public enum StateTU
    {
        /// <summary>
        /// None is 0 and has no Settings text. On is 1 and Off is 2, so a default StateTU is
        /// neither On nor Off.
        /// </summary>
        None = 0,
        [Quarerio.Common.Shared.Settings("Включить")]
        On = 1,
        [Quarerio.Common.Shared.Settings("Выключить")]
        Off = 2  
    }

    /// <summary>
    /// Параметры преобразования: АЦП -> значение
    /// </summary>
    public struct ValueCalcParams
    {
        /// <summary>
        /// Значение Кт
        /// </summary>
        public Double CoeffCalibr;

        /// <summary>
        /// Минимальное значение АЦП
        /// </summary>
        public Int32 MinADC;

        /// <summary>
        /// Максимальное значение АЦП
        /// </summary>
        public Int32 MaxADC;

        /// <summary>
        /// Минимальное значение величины
        /// </summary>
        public Double MinValue;

        /// <summary>
        /// Максимальное значение величины
        /// </summary>
        public Double MaxValue;
    }
    #endregion    

    #region Delegates
    public delegate void SetStateHandler(UserType userType);
    public delegate void SetEnabledHandler(Control control, Boolean enabled);

    public delegate void SetDataSourceHandler(System.Data.DataTable dataTable);
    /// <summary>
    /// Extended form of SetDataSourceHandler that also receives the owner control, the parameter
    /// category and the grid to fill.
    /// </summary>
    public delegate void SetDataSourceHandler1(Control owner, IParams param, System.Data.DataTable dataTable, DataGridView dataGridView);

    #endregion
}
