using System;

using Quarerio.Public;
using Quarerio.Protocols;
using Quarerio.Protocols.TK16L;
using Quarerio.Public.Exceptions;

using Quarerio.Energy.TkClient;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Класс исключений для компонента TcpClient16L
    /// </summary>
    [Quarerio.Common.Shared.ExcludeObfuscation]
    public class TK16lClientException : TMy_Exception
    {
        /// <summary>
        /// Создать исключение - конструктор
        /// </summary>
        /// <param name="msg">Текст исключения</param>
        public TK16lClientException(string msg)
            : base(msg, ExceptionClass.TK16lClient, 0)
        {
        }

        /// <summary>
        /// Создать исключение - конструктор
        /// </summary>
        /// <param name="msg">Текст исключения</param>
        /// <param name="ExcCode">Код исключения</param>
        public TK16lClientException(string msg, enum_ClientExceptionCodes ExcCode)
            : this(msg, ExcCode, null)
        {
        }

        /// <summary>
        /// Создать исключение - конструктор
        /// </summary>
        /// <param name="msg">Текст исключения</param>
        /// <param name="ExcCode">Код исключения</param>
        /// <param name="InnerExc">Внутреннее исключение, или null</param>
        public TK16lClientException(string msg, enum_ClientExceptionCodes ExcCode, Exception InnerExc)
            : base(msg, ExceptionClass.TK16lClient, (int)(ExcCode), InnerExc)
        {
        }
    }
}
