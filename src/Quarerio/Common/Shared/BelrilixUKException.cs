using System;
using Quarerio.Public.Exceptions;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Исключение драйвера платы УК
    /// </summary>
    [ExcludeObfuscation]
    public class BelrilixUKException : TMy_Exception
    {
        /// <summary>
        /// The code is stored as int under ExceptionClass.DriverUK.
        /// </summary>
        public BelrilixUKException(string message, ExceptCodeUK code)
            : base(message, ExceptionClass.DriverUK, (int)code)
        {
        }
    }
}
