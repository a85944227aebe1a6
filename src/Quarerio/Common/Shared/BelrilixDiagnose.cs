using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Инструменты для логгирования.
    /// </summary>
    public static class BelrilixDiagnose
    {
        #region Методы
        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="message">Текст.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.Conditional("TRACE")]
        public static void WriteLine(string message)
        {
            // Untagged messages count as TraceLevel.Service. The Conditional attributes remove
            // calls from callers compiled without DEBUG or TRACE.
            WriteLine(TraceLevel.Service, message);
        }

        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="message">Текст.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.Conditional("TRACE")]
        public static void WriteLine(TraceLevel traceLevel, string message)
        {
            if (!IsTrace(traceLevel))
                return;

            BelrilixTrace.WriteLine(message);
        }

        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="message">Текст.</param>
        /// <param name="list">Параметры.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.Conditional("TRACE")]
        public static void WriteLine(string message, params object[] list)
        {
            WriteLine(TraceLevel.Service, message, list);
        }

        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="message">Текст.</param>
        /// <param name="list">Параметры.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.Conditional("TRACE")]
        public static void WriteLine(TraceLevel traceLevel, string message, params object[] list)
        {
            if (!IsTrace(traceLevel))
                return;

            // Formatting runs only after the level check. A format string and list that do not
            // match throw FormatException.
            BelrilixTrace.WriteLine(String.Format(message, list));
        }

        /// <summary>
        /// Записывает текст в лог.
        /// </summary>
        /// <param name="message">Текст.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.Conditional("TRACE")]
        public static void Write(string message)
        {
            Write(TraceLevel.Service, message);
        }

        /// <summary>
        /// Записывает текст в лог.
        /// </summary>
        /// <param name="message">Текст.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.Conditional("TRACE")]
        public static void Write(TraceLevel traceLevel, string message)
        {
            if (!IsTrace(traceLevel))
                return;

            BelrilixTrace.Write(message);
        }
        
        /// <summary>
        /// Записывает в лог походящий на ошибку текст.
        /// </summary>
        /// <param name="info">Сопроводительный текст.</param>
        /// <param name="exception">Протокол действий.</param>
        public static void WriteException(string info, Exception exception)
        {
            WriteException(info, exception, true);
        }

        /// <summary>
        /// Записывает в лог походящий на ошибку текст.
        /// </summary>
        /// <param name="info">Сопроводительный текст.</param>
        /// <param name="exception">Протокол действий.</param>
        /// <param name="isSuppress">Подавленная ошибка.</param>
        public static void WriteException(string info, Exception exception, bool isSuppress)
        {
            // TMy_Exception adds its ErrorCode to the header. An error code of 5, suppressed,
            // gives "EXCEPTION (ErrorCode=5)(suppress): info" followed by the exception text.
            if (exception is TMy_Exception)
                info = string.Format("EXCEPTION (ErrorCode={0}){1}: {2} \r\n{3}", (exception as TMy_Exception).ErrorCode, isSuppress ? "(suppress)" : "",
                    info, exception);
            else
                info = string.Format("EXCEPTION {0}: {1} \r\n{2}", isSuppress ? "(suppress)" : "", info, exception);
            // This goes through the conditional Service-level WriteLine. In a build without DEBUG
            // or TRACE only the errors file gets the text.
            WriteLine(info);

            // Forces buffered trace output out now, so the error is not left waiting for a timer.
            Flush();

            // Exceptions reach the errors file whatever the trace level. Each line gets its own
            // timestamp from MessageInfo.
            if (_errorsFile != null)
            {
                _errorsFile.WriteLine(MessageInfo(info));
                _errorsFile.Flush();
            }
        }

        /// <summary>
        /// Записывает в лог походящий на ошибку текст.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public static void WriteWarning(string message)
        {
            message = String.Format("WARNING: {0}", message);
            WriteLine(message);

            Flush();

            if(_errorsFile != null)
            {
                _errorsFile.WriteLine(MessageInfo(message));
                _errorsFile.Flush();
            }
        }

        /// <summary>
        /// Записывает в лог походящий на ошибку текст.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="list">Параметры.</param>
        public static void WriteWarning(string message, params object[] list)
        {
            WriteWarning(string.Format(message, list));
        }

        /// <summary>
        /// Записывает в лог походящий на ошибку текст.
        /// </summary>
        /// <param name="traceLevel">Уровень отладки.</param>
        /// <param name="message">Сообщение.</param>
        public static void WriteWarning(TraceLevel traceLevel, string message)
        {
            // Only the level-taking warning overloads filter. The plain ones always reach the
            // errors file.
            if (!IsTrace(traceLevel))
                return;

            WriteWarning(message);
        }

        /// <summary>
        /// Записывает в лог походящий на ошибку текст.
        /// </summary>
        /// <param name="traceLevel">Уровень отладки.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="list">Параметры.</param>
        public static void WriteWarning(TraceLevel traceLevel, string message, params object[] list)
        {
            if (!IsTrace(traceLevel))
                return;

            WriteWarning(string.Format(message, list));
        }

        /// <summary>
        /// Записывает в лог ошибку.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public static void WriteError(string message)
        {
            message = String.Format("ERROR: {0}", message);
            WriteLine(message);

            Flush();

            if (_errorsFile != null)
            {
                _errorsFile.WriteLine(MessageInfo(message));
                _errorsFile.Flush();
            }
        }

        /// <summary>
        /// Записывает в лог ошибку.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="list">Параметры.</param>
        public static void WriteError(string message, params object[] list)
        {
            WriteError(string.Format(message, list));
        }

        /// <summary>
        /// Скидывает буферизированные данные в вывод.
        /// </summary>
        /// <remarks>Вызов метода может быть напрягающим, так как при нем происходит непосредственная запись на диск.</remarks>
        public static void Flush()
        {
            BelrilixTrace.Flush();
        }

        /// <summary>
        /// Уровень отладки.
        /// </summary>
        /// <remarks>Определяет, что должно быть написано для вывода.</remarks>
        public static TraceLevel TraceLevel
        {
            get { return _traceLevel; }
            set { _traceLevel = value; }
        }

        /// <summary>
        /// Проверяет возможность трассировки.
        /// </summary>
        /// <param name="traceLevel">Уровень трассировки.</param>
        /// <returns>Признак возможности.</returns>
        public static bool IsTrace(TraceLevel traceLevel)
        {
            // Lower numbers rank higher. A message passes when its value does not exceed the
            // configured level, which defaults to All.
            return (int)traceLevel <= (int)_traceLevel;
        }

        /// <summary>
        /// Покдгтовка матрицы в строку.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="offset">Отступ.</param>
        /// <param name="length">Размер.</param>
        /// <param name="detail">Признак детализации.</param>
        /// <returns>Строка с данными.</returns>
        public static string DataToStr(byte[] data, int offset, int length, bool detail)
        {
            // A null array or zero length gives an empty string. Offset and length are otherwise
            // passed on without checks.
            if (data == null || length == 0)
                return string.Empty;

            return BelrilixDebug.DataToStr(data, offset, length, detail);
        }

        /// <summary>
        /// Покдгтовка матрицы в строку.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="offset">Отступ.</param>
        /// <param name="length">Размер.</param>
        /// <returns>Строка с данными.</returns>
        public static string DataToStr(byte[] data, int offset, int length)
        {
            if (data == null || length == 0)
                return string.Empty;

            return BelrilixDebug.DataToStr(data, offset, length, false);
        }

        /// <summary>
        /// Покдгтовка матрицы в строку.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="detail">Признак детализации.</param>
        /// <returns>Строка с данными.</returns>
        public static string DataToStr(byte[] data, bool detail)
        {
            if (data == null || data.Length == 0)
                return string.Empty;

            return BelrilixDebug.DataToStr(data, 0, data.Length, detail);
        }

        /// <summary>
        /// Покдгтовка матрицы в строку.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <returns>Строка с данными.</returns>
        public static string DataToStr(byte[] data)
        {
            if (data == null || data.Length == 0)
                return string.Empty;

            return BelrilixDebug.DataToStr(data, 0, data.Length, false);
        }

        /// <summary>
        /// Добавляет прослушиватель ошибок.
        /// </summary>
        /// <param name="fileName">Имя файла протокола.</param>
        public static void AddErrorsListner(string fileName)
        {
            // Only one errors file exists at a time. Disposing the previous listener writes out
            // its buffered data first.
            if (_errorsFile != null)
                _errorsFile.Dispose();

            _errorsFile = new BelrilixFileTraceListener(fileName);
        }
        
        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает количество возможных слушателей сообщений.
        /// </summary>
        public static int CountListeners
        {
            // BelrilixDebug always reports zero, so this equals the BelrilixTrace count.
            get { return BelrilixDebug.CountListeners + BelrilixTrace.CountListeners; }
        }
        #endregion

        #region Присоединённые методы
                /// <summary>
        /// Подготавливает информацию сообщения.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <returns>Строка информации.</returns>
        private static string MessageInfo(string message)
        {
            // This uses the date format dd.MM.yy, unlike the dd/MM/yyyy used by Debugger.
            return string.Format("{0:dd.MM.yy HH:mm:ss.fff} {1}", DateTime.Now, message);
        }
        #endregion

        #region Переменные
        
        /// <summary>
        /// Файл с ошибками логов.
        /// </summary>
        private static BelrilixFileTraceListener _errorsFile = null;

        /// <summary>
        /// Уровень трассировки.
        /// </summary>
        private static TraceLevel _traceLevel = TraceLevel.All;

        #endregion
    }
}
