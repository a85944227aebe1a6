using System;
using Quarerio.Public.Exceptions;

namespace Quarerio.Public.SerialPorts
{
    /// <summary>
    /// Исключение при работе с последовательным портом
    /// </summary>
    public class ESerial_PortException : TMy_Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="message">Сообщение об ошибке</param>
        /// <param name="code">Код ошибки</param>
        /// <param name="inner">Вложенное исключение</param>
        public ESerial_PortException(string message, int code, Exception inner)
            : base(message, ExceptionClass.Port, code, inner) { }
    }
}
