using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Класс для вывода отладочных и трассированных сообщений
    /// </summary>
    public static class BelrilixTrace
    {
        /// <summary>
        /// Имя файла трассы по умолчанию
        /// </summary>
        private const string _defaultTraceFile = "trace.txt";

        /// <summary>
        /// Максимальный размер файла по умолчанию
        /// </summary>
        private const int _defaultMaxFileSize = 500; // в kb

        /// <summary>
        /// Признак замены буферизованого вывода в прямой поток
        /// </summary>
        public static bool AutoFlush = false;

        /// <summary>
        /// Слушаетли трейсов
        /// </summary>
        private static List<TraceListener> _listners = 
            new List<TraceListener>();

        /// <summary>
        /// Файловый слушатель трейсов
        /// </summary>
        private static BelrilixFileTraceListener _fileListener = null;

        /// <summary>
        /// Консольный слушатель трейсов
        /// </summary>
        private static BelrilixConsoleTraceListener _consoleListener = null;

        /// <summary>
        /// TCP-слушатель трейсов
        /// </summary>
        private static BelrilixTcpTraceListener _tcpListener = null;

        /// <summary>
        /// Длительность сообщения в мсек
        /// </summary>
        private static Quarerio.Public.Stopwatch _duration = new Quarerio.Public.Stopwatch();

        /// <summary>
        /// Добавление файлового слушатели трейса с именем по умолчанию
        /// </summary>
        [Conditional("TRACE")]
        public static void AddFileListener()
        {
            AddFileListener(_defaultTraceFile, _defaultMaxFileSize);
        }

        /// <summary>
        /// Добавление файлового слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void AddFileListener(string fileName)
        {
            AddFileListener(fileName, _defaultMaxFileSize);
        }

        /// <summary>
        /// Добавление файлового слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void AddFileListener(string fileName, int maxFileSize)
        {
            // Only the first file listener counts: a later call, even with another name or size,
            // is ignored until RemoveFileListener clears the field.
            if (_fileListener != null)
            {
                return;
            }

            _fileListener = new BelrilixFileTraceListener(fileName, maxFileSize);
            _listners.Add(_fileListener);
        }

        /// <summary>
        /// Удаление файлового слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void RemoveFileListener()
        {
            if (_fileListener == null)
            {
                return;
            }

            // The list entry and the field are cleared together, otherwise a later AddFileListener
            // would return early while nothing writes to the file.
            _listners.Remove(_fileListener);
            _fileListener = null;
        }

        /// <summary>
        /// Добавление консольного слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void AddConsoleListener()
        {
            if (_consoleListener != null)
            {
                return;
            }

            _consoleListener = new BelrilixConsoleTraceListener();
            _listners.Add(_consoleListener);
        }

        /// <summary>
        /// Удаление консольного слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void RemoveConsoleListener()
        {
            if (_consoleListener == null)
            {
                return;
            }

            _listners.Remove(_consoleListener);
            _consoleListener = null;
        }

        /// <summary>
        /// Добавление TCP слушатели трейса c портом по умолчанию
        /// </summary>
        [Conditional("TRACE")]
        public static void AddTcpListener()
        {
            if (_tcpListener != null)
            {
                return;
            }

            // Port 9999 is used when none is given; a second add is ignored while a TCP listener
            // exists.
            _tcpListener = new BelrilixTcpTraceListener(9999);
            _listners.Add(_tcpListener);
        }

        /// <summary>
        /// Добавление TCP слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void AddTcpListener(ushort tcpPort)
        {
            if (_tcpListener != null)
            {
                return;
            }

            _tcpListener = new BelrilixTcpTraceListener(tcpPort);
            _listners.Add(_tcpListener);
        }

        /// <summary>
        /// Удаление TCP слушатели трейса
        /// </summary>
        [Conditional("TRACE")]
        public static void RemoveTcpListener()
        {
            if (_tcpListener == null)
            {
                return;
            }

            // The listener leaves the list before it is closed, so WriteLine no longer reaches it.
            _listners.Remove(_tcpListener);
            _tcpListener.Close();
            _tcpListener = null;
        }

        /// <summary>
        /// Формирует и выводит трассированное сообщение 
        /// с информацией о дате, подразделении, модуле и сообщением
        /// </summary>
        [Conditional("TRACE")]
        public static void WriteLine(string message)
        {
            // With no listeners the timestamp is never built. Because of the Conditional
            // attribute, callers compiled without TRACE skip these calls entirely.
            if (_listners.Count == 0)
            {
                return;
            }

            // Each line reads "dd.MM.yy HH:mm:ss.fff [thread id] message" in local time; the
            // thread id tells interleaved threads apart.
            message = string.Format("{0:dd.MM.yy HH:mm:ss.fff} [{1}] {2}", DateTime.Now,
                Thread.CurrentThread.ManagedThreadId, message);

            for (int i = 0; i < _listners.Count; i++)
            {
                _listners[i].WriteLine(message);

                // AutoFlush pushes each line out at once instead of leaving it in listener
                // buffers, at the cost of one flush per listener per line.
                if (AutoFlush)
                {
                    _listners[i].Flush();
                }
            }
        }

        /// <summary>
        /// Формирует и выводит неоконченную трассированные сообщения
        /// </summary>
        [Conditional("TRACE")]
        public static void Write(string message)
        {
            if (_listners.Count == 0)
            {
                return;
            }

            // No timestamp or newline is added, so several calls can build one line.
            for (int i = 0; i < _listners.Count; i++)
            {
                _listners[i].Write(message);

                if (AutoFlush)
                {
                    _listners[i].Flush();
                }
            }
        }

        /// <summary>
        /// Сбрасывает данные в поток
        /// </summary>
        [Conditional("TRACE")]
        public static void Flush()
        {
            for (int i = 0; i < _listners.Count; i++)
            {
                _listners[i].Flush();
            }
        }

        /// <summary>
        /// Количесто слушателей трейсов
        /// </summary>
        public static int CountListeners
        {
            // This property has no Conditional attribute, so it can be called in every build.
            get
            {
                return _listners.Count;
            }
        }

        /// <summary>
        /// Конвертирует данные из массива байт в строку формата 00 01 02 ...
        /// </summary>
        public static string DataToStr(byte[] data, int offset, int length)
        {
            StringBuilder sb = new StringBuilder();

            // Every byte gives two upper-case hex digits and a space, trailing one included:
            // {0x0A, 0xFF} gives "0A FF ". Length 0 gives an empty string; offset plus length past
            // the array end throws.
            for (int i = offset; i < offset + length; i++)
            {
                sb.Append(data[i].ToString("X2"));
                sb.Append(" ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Возвращает длительность сообщения и 
        /// заново запускает счётчик длительности
        /// </summary>
        private static uint GetDuration()
        {
            // The lock makes read-and-restart one step, so two threads never both get the same
            // interval; each call returns milliseconds since the previous restart.
            lock(_duration)
            {
                uint duration = _duration.ElapsedMilliseconds;
                _duration.Restart();
                return duration;
            }
        }
    }
}
