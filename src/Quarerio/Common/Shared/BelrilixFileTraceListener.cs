using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Quarerio.Public;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Слушатель протоколирующий информацию в файл.
    /// </summary>
    [ExcludeObfuscation]
    public class BelrilixFileTraceListener : System.Diagnostics.TraceListener
    {
        #region Конственые методы

        /// <summary>
        /// Открывает новый экземпляр слушателя протоколирующих данных в файл.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        public BelrilixFileTraceListener(string fileName)
            : this(fileName, 500)
        {
        }

        /// <summary>
        /// Открывает новый экземпляр слушателя протоколирующих данных в файл.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        /// <param name="maxFileSize">Максимальный размер файла в килобайтах.</param>
        public BelrilixFileTraceListener(string fileName, int maxFileSize)
            : base("TextWriter")
        {
            // maxFileSize is in kilobytes: 500 becomes 512,000 bytes. Zero turns off rotation in
            // CheckFileSize.
            _fileName = string.Empty;
            _maxFileSize = maxFileSize * 1024;
            // The timer runs from construction with a 5 s period. When nothing is buffered, Flush
            // moves zero bytes and returns.
            _flushTimer = new Timer(OnTimerFlush, null, _flushTimeout, _flushTimeout);

            // A bare file name is placed beside the executing assembly's module rather than in the
            // current directory.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                _fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) ?? string.Empty;

            _fileName = Path.Combine(_fileName, fileName);

            string directory = Path.GetDirectoryName(_fileName);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Деструктор.
        /// </summary>
        ~BelrilixFileTraceListener()
        {
            Dispose(false);
        }

        /// <summary>
        /// Закрывает файл, поток или процесс вывода.
        /// </summary>
        public override void Close()
        {
            // The next Flush reopens the file, so closing does not stop logging.
            lock (this)
            {
                if (_file.IsOpen)
                    _file.Close();
            }
        }

        /// <summary>
        /// Освобождает данные.
        /// </summary>
        /// <param name="disposing">Признак вызова метода Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                // Buffered data is written before the file is closed. On the finalizer path the
                // timer is left undisposed.
                Flush();
                Close();

                if (disposing)
                    _flushTimer.Dispose();

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Сбрасывает буфер вывода, заставляя его записать все буферизированные данные в хранилище данных.
        /// </summary>
        public override void Flush()
        {
            // The lock order is this, then _dataLock inside FlushData. Write takes only _dataLock, so
            // writers are not held up by the disk write.
            lock (this)
            {
                FlushData();

                if (_dataWriteLength == 0)
                    return;

                try
                {
                    InitFile();
                    _file.Write(_dataWrite, 0, _dataWriteLength);
                    _file.Flush();
                    CheckFileSize();
                }
                catch
                {
                    // On any write failure the file is closed and the moved batch is not retried.
                    // The next FlushData overwrites _dataWrite.
                    Close();
                }
                finally
                {
                    // On Windows CE the file is closed after every flush, so it is never held open
                    // between flushes.
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        Close();
                }
            }
        }

        /// <summary>
        /// Запись сообщения в конец файла или потока.
        /// </summary>
        /// <param name="message">Запись сообщения.</param>
        public override void Write(string message)
        {
            lock (_dataLock)
            {
                if (string.IsNullOrEmpty(message))
                    return;

                // Text is stored as UTF-8, not the code page Debugger uses. The buffer is grown to
                // fit the message plus one byte.
                int byteCount = Encoding.UTF8.GetByteCount(message);
                CheckBufferSize(ref _data, _dataLength + byteCount + 1);
                Encoding.UTF8.GetBytes(message, 0, message.Length, _data, _dataLength);
                _dataLength += byteCount;

                // Only the first write after a timer tick resets the 5 s countdown. Later writes
                // leave it alone, so data waits about 5 s at most.
                StartFlushTimer();
            }
        }

        /// <summary>
        /// Записывает сообщение, за которым следует признак конца строки, в конец файла или потока.
        /// </summary>
        /// <param name="message">Запись сообщения.</param>
        public override void WriteLine(string message)
        {
            // Lines end with CRLF.
            Write(message + "\r\n");
        }
        #endregion

        #region Свойства

        /// <summary>
        /// Имя файла протокола.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }
        #endregion

        #region Присоединённые методы

        /// <summary>
        /// Запускает таймер сброса данных.
        /// </summary>
        private void StartFlushTimer()
        {
            lock (_dataLock)
            {
                if (_flushTimerEnabled)
                    return;

                _flushTimer.Change(_flushTimeout, _flushTimeout);
                _flushTimerEnabled = true;
            }
        }

        /// <summary>
        /// Обработка срабатывания таймера сброса данных.
        /// </summary>
        /// <param name="state">Состояние.</param>
        private void OnTimerFlush(object state)
        {
            lock (_dataLock)
            {
                _flushTimerEnabled = false;
            }

            Flush();
        }

        /// <summary>
        /// Переносит накопленные данные в буфер записи.
        /// </summary>
        private void FlushData()
        {
            lock (_dataLock)
            {
                // The copy and reset happen under _dataLock, so Write can refill _data while the disk
                // write proceeds.
                ArrayToData(_data, 0, ref _dataWrite, 0, _dataLength);
                _dataWriteLength = _dataLength;
                _dataLength = 0;
            }
        }

        /// <summary>
        /// Открывает файл для дозаписи.
        /// </summary>
        private void InitFile()
        {
            if (!_file.IsOpen)
                _file.CreateFile(_fileName, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);

            // Each flush appends at the end, even when the file stayed open from the last one.
            _file.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Проверяет размер файла и при превышении переименовывает его в старый.
        /// </summary>
        private void CheckFileSize()
        {
            // At or above the limit after a flush, "trace.log" is renamed to "trace_old.log",
            // replacing any earlier one. The next flush starts a new file, so at most two files
            // exist.
            if (_maxFileSize == 0 || _file.Length < _maxFileSize)
                return;

            Close();

            string oldFileName = GetOldFileName(_fileName);
            if (File.Exists(oldFileName))
                File.Delete(oldFileName);

            File.Move(_fileName, oldFileName);
        }

        /// <summary>
        /// Получает имя старого файла протокола.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        /// <returns>Имя старого файла.</returns>
        private string GetOldFileName(string fileName)
        {
            string oldFileName = Path.GetDirectoryName(fileName) ?? string.Empty;
            oldFileName = Path.Combine(oldFileName, Path.GetFileNameWithoutExtension(fileName) + "_old" + Path.GetExtension(fileName));
            return oldFileName;
        }

        /// <summary>
        /// Проверяет размер буфера и при необходимости увеличивает его.
        /// </summary>
        /// <param name="data">Буфер.</param>
        /// <param name="length">Требуемый размер.</param>
        private void CheckBufferSize(ref byte[] data, int length)
        {
            // A null buffer is created at exactly the needed size, and the length check below then
            // returns.
            if (data == null)
                data = new byte[length];

            if (length <= data.Length)
                return;

            // The buffer grows to twice the required size: needing 150 bytes gives 300.
            length *= 2;
            byte[] newData = new byte[length];
            ArrayToData(data, 0, ref newData, 0, data.Length);
            data = newData;
        }

        /// <summary>
        /// Копирует матрицу в буфер данных.
        /// </summary>
        /// <param name="value">Исходная матрица.</param>
        /// <param name="valueOffset">Отступ в исходной матрице.</param>
        /// <param name="data">Буфер данных.</param>
        /// <param name="dataOffset">Отступ в буфере.</param>
        /// <param name="count">Количество.</param>
        private void ArrayToData(byte[] value, int valueOffset, ref byte[] data, int dataOffset, int count)
        {
            // The destination is always grown first. The copy is skipped silently when the source
            // range runs past the end of value.
            CheckBufferSize(ref data, dataOffset + count);

            if (value == null || value.Length == 0 || count == 0)
                return;

            if (valueOffset + count <= value.Length)
                Buffer.BlockCopy(value, valueOffset, data, dataOffset, count);
        }
        #endregion

        #region Поля

        /// <summary>
        /// Период сброса данных в миллисекундах.
        /// </summary>
        private const int _flushTimeout = 5000;

        /// <summary>
        /// Максимальный размер файла в байтах.
        /// </summary>
        private readonly int _maxFileSize;

        /// <summary>
        /// Полное имя файла.
        /// </summary>
        private readonly string _fileName;

        /// <summary>
        /// Размер накопленных данных.
        /// </summary>
        private int _dataLength;

        /// <summary>
        /// Размер данных для записи.
        /// </summary>
        private int _dataWriteLength;

        /// <summary>
        /// Таймер сброса данных.
        /// </summary>
        private readonly Timer _flushTimer;

        /// <summary>
        /// Признак запущенного таймера.
        /// </summary>
        private bool _flushTimerEnabled;

        /// <summary>
        /// Файл протокола.
        /// </summary>
        private readonly BelrilixFileStream _file = new BelrilixFileStream();

        /// <summary>
        /// Накопленные данные.
        /// </summary>
        private byte[] _data = new byte[100];

        /// <summary>
        /// Объект синхронизации накопленных данных.
        /// </summary>
        private readonly object _dataLock = new object();

        /// <summary>
        /// Данные для записи.
        /// </summary>
        private byte[] _dataWrite = new byte[100];

        #endregion
    }
}
