using System;

namespace Quarerio.Public.Exceptions
{
    /// <summary>
    /// Базовое исключение библиотек: вид исключения и его код.
    /// </summary>
    public class TMy_Exception : Exception
    {
        private readonly ExceptionClass _exceptionClass;
        private readonly int _errorCode;

        /// <summary>
        /// This constructor leaves the exception class at its default and ErrorCode at 0.
        /// </summary>
        public TMy_Exception(string message)
            : base(message)
        {
        }

        public TMy_Exception(string message, ExceptionClass exceptionClass, int errorCode)
            : this(message, exceptionClass, errorCode, null)
        {
        }

        /// <summary>
        /// innerException may be null; the three-argument constructor passes null.
        /// </summary>
        public TMy_Exception(string message, ExceptionClass exceptionClass, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            _exceptionClass = exceptionClass;
            _errorCode = errorCode;
        }

        /// <summary> Код исключения (0, если не задан) </summary>
        public int ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
