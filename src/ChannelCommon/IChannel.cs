namespace ChannelCommon
{
    #region class DataStateCommand

    public delegate void GetAddressesHandler(ChannelClient client, ProtocolChannel.ErrorCode errorCode, string[] addressList);
    public delegate void InitHandler(ChannelClient client, ProtocolChannel.ErrorCode errorCode, string address, string serialNumber);
    public delegate void GetAddressStateHandler(ChannelClient client, ProtocolChannel.ErrorCode errorCode, string address, ProtocolChannel.AddressState addressState);
    
    /// <summary>
    /// Состояние команды чтения/записи
    /// </summary>
    public enum StateCommand
    {
        /// <summary>
        /// None is 0, the default for a new command state.
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None,

        /// <summary>
        /// Передача данных
        /// </summary>
        [Quarerio.Common.Shared.Settings("Transmit")]
        Transmit,

        /// <summary>
        /// Ожидание ответа
        /// </summary>
        [Quarerio.Common.Shared.Settings("WaitAnswer")]
        WaitAnswer,

        /// <summary>
        /// Обработка завершения команды
        /// </summary>
        [Quarerio.Common.Shared.Settings("Complete")]
        Complete,

        /// <summary>
        /// Устройство недоступно в связи с ошибкой соединения (DisconnectCounterFail)
        /// </summary>
        [Quarerio.Common.Shared.Settings("DeviceNotAvailable")]
        DeviceNotAvailable
    }
    #endregion

    /// <summary>
    /// Тип конечной точки
    /// </summary>
    public enum EndPointType
    {
        /// <summary>
        /// Values are implicit (None 0, Tcp 1, Plc 2). Inserting a member shifts every later value.
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None,

        [Quarerio.Common.Shared.Settings("Tcp")]
        Tcp,

        [Quarerio.Common.Shared.Settings("Plc")]
        Plc
    }

    /// <summary>
    /// Интерфейс канала связи с USPD
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// Установка соедениения
        /// </summary>
        void Connect();

        /// <summary>
        /// Разрыв соедениения
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Тип текущего канала
        /// </summary>
        /// <returns></returns>
        ProtocolChannel.ChannelType ChannelType { get; }

        /// <summary>
        /// Состояние соединения
        /// </summary>
        /// <returns></returns>
        bool Connected { get; }

        /// <summary>
        /// Доступна ли посылка (Availiable.EnableSend)
        /// </summary>
        bool IsWriteAvailable(string address);

        /// <summary>
        /// Записать данные в канал
        /// </summary>
        void Write(string address, byte[] data);

        /// <summary>
        /// Прочитать очередые данные из канала
        /// </summary>
        /// <param name="data"></param>
        /// <returns>false-данные отсутствуют, true-данные прочитаны</returns>
        bool Read(out string address, out byte[] data);

        /// <summary>
        /// Обработка состояний
        /// </summary>
        void BackgroundProcess();

        /// <summary>
        /// Сбросить буфер
        /// </summary>
        void PurgeBuffer();

        string LineInfo { get; }
    }

    /// <summary>
    /// Adds address discovery to a channel. The list comes back synchronously through the out
    /// parameter.
    /// </summary>
    public interface IChannelMaster : IChannel
    {
        /// <summary>
        /// Получить адреса, доступные на данной линии
        /// </summary>
        /// <returns></returns>
        void GetAddresses(out string[] addresses);
    }

    #region Параметры принимаемой команды интерфейса IChannel

    /// <summary>
    /// Параметры принимаемой команды
    /// </summary>
    public struct ReceiveCmndParams
    {
        public string Address;
        public ProtocolPack.CommandPackParams PackParams;
        public byte[] Data;
    }
    #endregion

    /// <summary>
    /// length is passed by ref, so the handler may change it. packetLength must be assigned on
    /// every return path.
    /// </summary>
    public delegate bool CompleteReceiveHandler(byte[] data, ref int length, out int packetLength);
}
