/*
 * Logging contract with format-style messages at plain, warning and error levels, exception
 * logging, and a check for a trace level.
 */
using System;

namespace Quarerio.Common.Shared
{
    public interface ILog
    {
        bool IsTrace(TraceLevel traceLevel);
        void Log(string message, params object[] args);
        void LogWarning(string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogException(Exception exception, string message, params object[] args);
    }
}
