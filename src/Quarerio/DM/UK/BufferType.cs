namespace Quarerio.DM.UK
{
    /// <summary>
    /// Тип буфера посылки
    /// </summary>
    public enum BufferType
    {
        /// <summary>
        /// Same values as the TMDA BufferType; None is the default zero value.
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
