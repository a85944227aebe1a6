using System;
using Quarerio.Common.Shared;

namespace ChannelCommon.ProtocolChannel
{
    #region Protocol

    /// <summary>
    /// Тип канала
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum ChannelType
    {
        /// <summary>
        /// Не описан
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None,

        /// <summary>
        /// PlcSprint
        /// </summary>
        [Quarerio.Common.Shared.Settings("PlcSprint")]
        PlcSprint,

        /// <summary>
        /// TcpIp (через PLC-модем)
        /// </summary>
        [Quarerio.Common.Shared.Settings("TcpPlc")]
        TcpPlc,

        /// <summary>
        /// TcpIp (через коммутатор)
        /// </summary>
        [Quarerio.Common.Shared.Settings("Tcp")]
        Tcp
    }

    #endregion

    #region Команды клиента

    /// <summary>
    /// Команды от клиента к master-станции
    /// </summary>
    public enum CommandClient
    {
        /// <summary>
        /// Не определена
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None,

        /// <summary>
        /// Получить тип текущего канала
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetChannelType")]
        GetChannelType = 1,  
      
        /// <summary>
        /// Получить список адресов устройств с которыми установлена связь
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetAddresses")]
        GetAddresses,  

        /// <summary>
        /// Записать данные
        /// </summary>
        [Quarerio.Common.Shared.Settings("Write")]
        Write,

        /// <summary>
        /// Выполнить инициализацию канала связи
        /// </summary>
        [Quarerio.Common.Shared.Settings("Init")]
        Init = 0x05,

        /// <summary>
        /// Получить состояние канала связи по address
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetAddressState")]
        GetAddressState = 0x06
    }

    #endregion

    #region Команды Сервера

    /// <summary>
    /// Команды от master-станции к клиенту
    /// </summary>
    public enum CommandServer
    {
        /// <summary>
        /// Не определена
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None = 0,

        /// <summary>
        /// Получить тип текущего канала
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetChannelType")]
        GetChannelType = 0x81,

        /// <summary>
        /// Получить список адресов устройств с которыми установлена связь
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetAddresses")]
        GetAddresses = 0x82,

        /// <summary>
        /// Получить список адресов устройств с которыми установлена связь (асинхронная команда)
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetAddressesAsync")]
        GetAddressesAsync = 0xC2,

        /// <summary>
        /// Записать данные
        /// </summary>
        [Quarerio.Common.Shared.Settings("Write")]
        Write = 0x83,

        /// <summary>
        /// Прочитать данные (асинхронная команда)
        /// </summary>
        [Quarerio.Common.Shared.Settings("ReadAsync")]
        ReadAsync = 0xC4,

        /// <summary>
        /// Выполнить инициализацию канала связи
        /// </summary>
        [Quarerio.Common.Shared.Settings("Init")]
        Init = 0x85,

        /// <summary>
        /// Выполнить инициализацию канала связи (асинхронная команда)
        /// </summary>
        [Quarerio.Common.Shared.Settings("InitAsync")]
        InitAsync = 0xC5,

        /// <summary>
        /// Получить состояние канала связи по address
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetAddressState")]
        GetAddressState = 0x86,

        /// <summary>
        /// Получить состояние канала связи по address (асинхронная команда)
        /// </summary>
        [Quarerio.Common.Shared.Settings("GetAddressStateAsync")]
        GetAddressStateAsync = 0xC6,
    }
    #endregion

    /// <summary>
    /// Ошибка в ответе по получению информации
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Ошибки нет
        /// </summary>
        [Quarerio.Common.Shared.Settings("OK")]
        OK = 0,

        /// <summary>
        /// Ошибка в канале
        /// </summary>
        [Quarerio.Common.Shared.Settings("ChannelFail")]
        ChannelFail,

        /// <summary>
        /// Неизвестный адрес
        /// </summary>
        [Quarerio.Common.Shared.Settings("UnknownAddress")]
        UnknownAddress,

        /// <summary>
        /// Адрес недоступен (userConnectState = ErrorCableUnavailable)
        /// </summary>
        [Quarerio.Common.Shared.Settings("UnavailableAddress")]
        UnavailableAddress,

        /// <summary>
        /// Ошибка связи с USPD
        /// </summary>
        [Quarerio.Common.Shared.Settings("Fail")]
        Fail = 0xFF
    }

    /// <summary>
    /// Состояние приема для данного адреса
    /// </summary>
    public enum AddressState
    {
        /// <summary>
        /// None is 0, the default before any state is known. The rest follow implicitly (Connected
        /// 1, TimeoutAnswer 2, NotAvailable 3, Connecting 4), so inserting a member renumbers the
        /// later ones.
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None,

        /// <summary>
        /// Соединение установлено (userConnectState=Connected)
        /// </summary>
        [Quarerio.Common.Shared.Settings("Connected")]
        Connected,

        /// <summary>
        /// Таймаут на прием мастром ответа
        /// </summary>
        [Quarerio.Common.Shared.Settings("TimeoutAnswer")]
        TimeoutAnswer,

        /// <summary>
        /// Адрес недоступен (true = userConnectState == ErrorCableUnavailable)
        /// </summary>
        [Quarerio.Common.Shared.Settings("NotAvailable")]
        NotAvailable,

        /// <summary>
        /// Во время Start'а контроллера зарегистрированы записи в журнале по
        /// событиям IsCounterSuccessSet и IsCounterFailSet
        /// </summary>
        [Quarerio.Common.Shared.Settings("Connecting")]
        Connecting
    }
}
