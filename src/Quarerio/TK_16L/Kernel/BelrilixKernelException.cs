/*
 * Provides kernel-level error support: a holder for a static message text, and an exception that
 * hands its message, numeric code and inner exception to the shared base exception, tagged with
 * the Kernel class.
 */
using Quarerio.Public.Exceptions;
using System;

namespace Quarerio.TK_16L.Kernel
{
    public class ExceptMessKernel
    {
        public static string StartRASError = "Ошибка при старте RAS сервера"; //В части RAS'а

        public ExceptMessKernel()
        {
        }
    }

    public class BelrilixKernelException : TMy_Exception
    {
        #region Constructor

        public BelrilixKernelException(string message, ExceptCodeKernel code, Exception inner)
            : base(message, ExceptionClass.Kernel, (int)code, inner)
        {
        }

        #endregion Constructor
    }
}
