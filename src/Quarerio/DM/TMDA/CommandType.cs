namespace Quarerio.DM.TMDA
{
    /// <summary>
    /// Типы сообщений, посылаемых клиентом серверу
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// None is 0, so an uninitialised field reads as no command; the real commands are
        /// 0x01..0x03.
        /// </summary>
        None = 0,

        /// <summary>
        /// Запрос информации об устройстве на сервере
        /// </summary>
        ReadDeviceInfo = 0x01,

        /// <summary>
        /// Запись описания устройства на сервер
        /// </summary>
        WriteSettings = 0x02,

        /// <summary>
        /// Запрос состояния на сервере для заданного ТМДА
        /// </summary>
        ReadState = 0x03
    }
}
