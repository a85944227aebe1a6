using System;
using System.Text;
using System.Threading;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Инструменты для отладки.
    /// </summary>
    public static class BelrilixDebug
    {
        #region Поля

        /// <summary>
        /// Имя файла трассировки по умолчанию.
        /// </summary>
        private const string _defaultDebugFile = "debug.txt";

        /// <summary>
        /// Максимальный размер файла трассировки по умолчанию.
        /// </summary>
        private const int _defaultMaxFileSize = 500;

        /// <summary>
        /// Размер данных до которого не выводить детализацию.
        /// </summary>
        private const int _sizeDataNotDetail = 100;
        
        /// <summary>
        /// Слушатель протоколирующий данные в файл.
        /// </summary>
        private static BelrilixFileTraceListener _fileListener;

        /// <summary>
        /// Слушатель протоколирующий данные в консоль.
        /// </summary>
        private static BelrilixConsoleTraceListener _consoleListener;

        /// <summary>
        /// Слушатель протоколирующий данные в TCP.
        /// </summary>
        private static BelrilixTcpTraceListener _tcpListener;
        #endregion

        #region Методы

        /// <summary>
        /// Добавляет прослушиватель файла трассировки.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void AddFileListener()
        {
            AddFileListener(_defaultDebugFile);
        }

        /// <summary>
        /// Добавляет прослушиватель файла трассировки.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void AddFileListener(string fileName)
        {
            // The default size is in kilobytes: 500 becomes 512,000 bytes inside the listener.
            AddFileListener(fileName, _defaultMaxFileSize);
        }

        /// <summary>
        /// Добавляет прослушиватель файла трассировки.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        /// <param name="maxFileSize">Максимальный размер файла в килобайтах.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void AddFileListener(string fileName, int maxFileSize)
        {
            // A second call is ignored while a listener exists, even with a different file name or
            // size.
            if (_fileListener != null)
                return;

            _fileListener = new BelrilixFileTraceListener(fileName, maxFileSize);
            // Calls are compiled out of callers built without DEBUG.
            System.Diagnostics.Debug.Listeners.Add(_fileListener);
        }

        /// <summary>
        /// Удаляет прослушиватель файла трассировки.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void RemoveFileListener()
        {
            if (_fileListener == null)
                return;

            // This only unregisters the listener. It is not disposed here, so its buffered data is
            // not written out by this call.
            System.Diagnostics.Debug.Listeners.Remove(_fileListener);
            _fileListener = null;
        }

        /// <summary>
        /// Добавляет прослушиватель консоли трассировки.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void AddConsoleListener()
        {
            if (_consoleListener != null)
                return;

            _consoleListener = new BelrilixConsoleTraceListener();
            System.Diagnostics.Debug.Listeners.Add(_consoleListener);
        }

        /// <summary>
        /// Удаляет прослушиватель консоли трассировки.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void RemoveConsoleListener()
        {
            if (_consoleListener == null)
                return;

            System.Diagnostics.Debug.Listeners.Remove(_consoleListener);
            _consoleListener = null;
        }

        /// <summary>
        /// Добавляет прослушиватель TCP.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void AddTcpListener()
        {
            if (_tcpListener != null)
                return;

            // The listener binds port 9999 on the loopback interface. If its constructor throws,
            // _tcpListener stays null and a later call can try again.
            _tcpListener = new BelrilixTcpTraceListener(9999);
            System.Diagnostics.Debug.Listeners.Add(_tcpListener);
        }

        /// <summary>
        /// Удаляет прослушиватель TCP.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void RemoveTcpListener()
        {
            if (_tcpListener == null)
                return;

            System.Diagnostics.Debug.Listeners.Remove(_tcpListener);
            _tcpListener.Close();
            _tcpListener = null;
        }

        /// <summary>
        /// Обводит сообщение TRACE в реализации Sysanix.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void WriteLine(string message)
        {
            message = String.Format("{0:dd.MM.yy HH:mm:ss.fff} [{1}] {2}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, message);
        }

        /// <summary>
        /// Обводит сообщение TRACE в реализации Sysanix.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Write(string message)
        {
        }

        /// <summary>
        /// Скидывает буферизированные данные в вывод.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Flush()
        {
        }

        /// <summary>
        /// Возвращает количество возможных слушателей сообщений.
        /// </summary>
        public static int CountListeners
        {
            get { return 0; }
        }

        /// <summary>
        /// Подготовка данных в строку.
        /// </summary>
        /// <param name="data">Матрица данных.</param>
        /// <param name="offset">Отступ.</param>
        /// <param name="length">Размер.</param>
        /// <param name="detail">Признак детализации.</param>
        /// <returns>Строка данных.</returns>
        public static string DataToStr(byte[] data, int offset, int length, bool detail)
        {
            // Up to 100 bytes are printed in full unless detail is set. For 150 bytes the output
            // is "[150]", bytes 0–97, " ...", then bytes 148 and 149. Indexes are not
            // range-checked, so offset + length past the array end throws
            // IndexOutOfRangeException.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("[{0}]", length));
            for (int i = offset; i < offset + length; i++)
            {
                if (!detail && length > _sizeDataNotDetail && i - offset >= _sizeDataNotDetail - 2 &&
                    i - offset <= length - 2)
                {
                    stringBuilder.Append(" ...");
                    i = offset + length - 2;
                }
                stringBuilder.Append(" ");
                stringBuilder.Append(data[i].ToString("X2"));
            }
            return stringBuilder.ToString();
        }
        #endregion
    }
}
