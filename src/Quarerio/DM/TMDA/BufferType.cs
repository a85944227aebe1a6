namespace Quarerio.DM.TMDA
{
    /// <summary>
    /// Тип буфера посылки
    /// </summary>
    public enum BufferType
    {
        /// <summary>
        /// None (0) is what default(BufferType) yields, meaning no type was set.
        /// </summary>
        None = 0,

        /// <summary>
        /// Буфер ответа на команду сервера
        /// </summary>
        AnswerCommands = 0x01,

        /// <summary>
        /// Буфер команд устройства на клиента
        /// </summary>
        DeviceCommands = 0x02
    }
}
