using System;
using Quarerio.Public.Exceptions;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Исключение для ошибок при работе с сокетом
    /// </summary>
    [ExcludeObfuscation]
    public class BelrilixSocketException : TMy_Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="message"></param>
        /// <param name="code"></param>
        /// <param name="inner"></param>
        public BelrilixSocketException(string message, ExceptCodeSock code, Exception inner)
            : base(message, ExceptionClass.Socket, (int)code, inner) { }
    }

    /// <summary>
    /// Класс со стандартными сообщениями исключений при работе с сокетом
    /// </summary>
    public class ExceptMessSock
    {
        /// <summary>
        /// Ошибка подключения
        /// </summary>
        public static string ConnectError = "Ошибка подключения сокета";
        /// <summary>
        /// Ошибка закрытия
        /// </summary>
        public static string CloseError = "Ошибка при закрытии сокета";
        /// <summary>
        /// Ошибка записи
        /// </summary>
        public static string WriteError = "Ошибка при записи в сокет";
        /// <summary>
        /// Ошибка чтения
        /// </summary>
        public static string ReadError = "Ошибка чтения из сокета";
        /// <summary>
        /// Сервер не отвечает
        /// </summary>
        public static string ResponseTimeout = "Сервер не отвечает";
        /// <summary>
        /// Некорректный ответ
        /// </summary>
        public static string IncorrectResponse = "Некорректный ответ сервера";
        /// <summary>
        /// Не подключен
        /// </summary>
        public static string NotConnected = "Сокет не подключен";
        /// <summary>
        /// Ошибка сокета
        /// </summary>
        public static string SocketError = "Ошибка сокета";
        /// <summary>
        /// Не читаемый сокет
        /// </summary>
        public static string SocketNotReadable = "Не читаемый сокет";
        /// <summary>
        /// Не записываемый сокет
        /// </summary>
        public static string SocketNotWritable = "Не записываемый сокет";
    }
}
