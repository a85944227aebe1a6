/*
 * Fixed Russian texts for the client's connection and decoding errors, plus a progress callback
 * for reading a module description. Most of the texts report that the connection has been closed.
 */
using System.Security.Cryptography;
using Quarerio.Common.Shared;
using System.Windows.Forms;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.PlcMeter;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// These are const strings, so their values are copied into every referencing assembly at
    /// compile time; a changed text needs those assemblies rebuilt.
    /// </summary>
    public struct ClientTextMessages
    {
        public const string NoTkConnection = "Подключение к ТК отсутствует.";
        public const string CloseTkConnection = "Соединение разорвано из-за некорректно принятных данных.";
        public const string BadTask = "Некорректный запрос или последовательность запросов.";
        public const string ErrorReceiveModuleType = "Тип модуля в отправленном пакете не совпал с принятым пакетом. Соединение разорвано.";
        public const string ErrorDecodingCommand = "Ошибка разбора команды. Соединение разорвано.";
        public const string ErrorDecodingModuleCommand = "Ошибка разбора команды модуля. Соединение разорвано.";
        public const string DataPartTimeOut = "Тайм-аут ответа или приема данных. Соединение разорвано.";
        public const string ReceiveTimeOut = "Тайм-аут приема пакета. Соединение разорвано.";
        public const string ProcessError = "Ошибка при чтении из сокета. Соединение разорвано.";
        public const string ErrorSendBytesSocket = "Ошибка отправки данных в сокет. Соединение разорвано.";
        public const string NoKeepAlive = "Не получено подтвеждения связи!";

    };
    /// <summary>
    /// Receives the bytes read so far and the total, e.g. 512 of 2048 is 25%. A handler that
    /// computes a ratio needs a guard for a total of zero.
    /// </summary>
    public delegate void GetModuleDescProgressDelegate(int readed_bytes, int total_bytes);
}
