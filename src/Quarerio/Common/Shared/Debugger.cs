/*
 * Writes timestamped, thread-tagged lines to a text log file, optionally echoing them to the
 * console, and separately gathers lines in memory that are appended to a named file on request.
 * The three WRITE_INFORMATION_TO_LOG_FILE overloads do nothing unless AllowDebugInfo is set. Each
 * one takes the process-wide mutex, recomputes FILE_PATH, opens the file for append and writes one
 * line through the shared fs and w fields, which are touched only while the mutex is held. When
 * Unlimited_Length is false and the file is over MaxFileLength, the file is deleted and restarted
 * with a notice line. WRITE_VIRTUAL and FLUSH_VIRTUAL_LOG share VIRTUAL_LOG, locking on the
 * builder itself, and the flush trims an oversized target file to 70% of the limit instead of
 * deleting it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Quarerio.Public;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Отладчик.
    /// </summary>
    public static class Debugger
    {
        #region Переменные

        private const string FILE_NAME = "LOG_FILE.txt";
        /// <summary>
        /// A relative directory that is put in front of the file name only on Windows CE or Unix.
        /// </summary>
        private static string FILE_PATH_PREF = Path.Combine("NandFlash2", "TK16L_LOGS");
        /// <summary>
        /// Overwritten at the start of every file write, so it holds the path used by the most
        /// recent call.
        /// </summary>
        private static string FILE_PATH = FILE_NAME;
        /// <summary>
        /// The limit is in bytes and is checked before appending. A file at 999,990 bytes takes a
        /// 50-byte line and grows to 1,000,040, and only the next call sees it over the limit and
        /// deletes it.
        /// </summary>
        private static int MaxFileLength = 1000 * 1000;
        public static bool Unlimited_Length = false;
        public static bool AllowDebugInfo = false;
        /// <summary>
        /// An unnamed mutex, so it serializes writers within this process only.
        /// </summary>
        private static Mutex mut = new Mutex();
        private static FileStream fs;
        private static StreamWriter w;
        /// <summary>
        /// Read and set only by the overload that takes a file name, to skip a message equal to the
        /// one it wrote last.
        /// </summary>
        private static string _lastString = null;
        /// <summary>
        /// The builder doubles as the lock object for both virtual-log methods.
        /// </summary>
        private static StringBuilder VIRTUAL_LOG = new StringBuilder();
        /// <summary>
        /// One stream instance is reused by every FLUSH_VIRTUAL_LOG call.
        /// </summary>
        private static BelrilixFileStream p_stream = new BelrilixFileStream();

        #endregion

        #region Методы

        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="str_to_write">Данные для записи.</param>
        public static void WRITE_INFORMATION_TO_LOG_FILE(string str_to_write)
        {
            WRITE_INFORMATION_TO_LOG_FILE(str_to_write, true);
        }

        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="str_to_write">Данные для записи.</param>
        /// <param name="writeToconsole">Записать в консоль тоже.</param>
        public static void WRITE_INFORMATION_TO_LOG_FILE(string str_to_write, bool writeToconsole)
        {
            // Returns before taking the mutex, so with debug info off nothing reaches the file or
            // the console.
            if (!AllowDebugInfo) return;

            // WaitOne without a timeout blocks until the mutex is acquired.
            if (!mut.WaitOne()) return;
            try
            {
                if (API.IsWindowsCE() || API.IsUnix())
                {
                    // On Windows CE and Unix the log goes under FILE_PATH_PREF; elsewhere it is a
                    // bare name relative to the current directory.
                    FILE_PATH = Path.Combine(FILE_PATH_PREF, FILE_NAME);
                }
                else
                {
                    FILE_PATH = FILE_NAME;
                }

                DateTime now = DateTime.Now;
                string nowStr = now.ToString("dd/MM/yyyy HH:mm:ss.fff");

                if (writeToconsole)
                {
                    Console.WriteLine(GetInfo(nowStr, str_to_write));
                }

                // GetDirectoryName gives an empty string for a bare file name, and the second test
                // keeps CreateDirectory from being called with it.
                if (!Directory.Exists(Path.GetDirectoryName(FILE_PATH)) && Path.GetDirectoryName(FILE_PATH) != "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FILE_PATH));
                }

                if (!File.Exists(FILE_PATH))
                {
                    fs = new FileStream(FILE_PATH, FileMode.Create, FileAccess.Write, FileShare.Read);
                    fs.Close();
                }

                fs = new FileStream(FILE_PATH, FileMode.Append, FileAccess.Write, FileShare.Read);

                // Rotation here discards the whole old file rather than keeping a copy.
                if (!Unlimited_Length && fs.Length > MaxFileLength)
                {
                    fs.Close();
                    File.Delete(FILE_PATH);
                    fs = new FileStream(FILE_PATH, FileMode.Create, FileAccess.Write, FileShare.Read);
                    // Text is encoded with code page 1251, not UTF-8.
                    w = new StreamWriter(fs, Encoding.GetEncoding(1251));
                    w.WriteLine(GetInfo(nowStr, "Файл был удален. Превышен максимальный размер."));
                    w.Close();
                    fs.Close();
                    // The file is reopened for append so the message follows the notice line.
                    fs = new FileStream(FILE_PATH, FileMode.Append, FileAccess.Write, FileShare.Read);
                }

                w = new StreamWriter(fs, Encoding.GetEncoding(1251));
                // GetInfo puts the time captured at the start of the call and the thread id before
                // the text.
                w.WriteLine(GetInfo(nowStr, str_to_write));
                w.Close();
                fs.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Released in finally, so the mutex is freed even when the empty catch above
                // swallows an I/O error. In that case the line is lost without any report.
                mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Записывает строку в лог.
        /// </summary>
        /// <param name="newFileName">Имя файла.</param>
        /// <param name="str_to_write">Данные для записи.</param>
        public static void WRITE_INFORMATION_TO_LOG_FILE(string newFileName, string str_to_write, bool writeToconsole)
        {
            if (!AllowDebugInfo) return;

            if (!mut.WaitOne()) return;
            try
            {
                // проверка на повтор
                if (_lastString == str_to_write)
                    return;
                // The duplicate test ignores the file name: writing "A" to x.txt and then "A" to
                // y.txt skips the second. An early return still runs finally and releases the
                // mutex.
                _lastString = str_to_write;
                if (API.IsWindowsCE() || API.IsUnix())
                {
                    // The caller's file name replaces FILE_NAME, and it stays in FILE_PATH until
                    // the next call overwrites it.
                    FILE_PATH = Path.Combine(FILE_PATH_PREF, newFileName);
                }
                else
                {
                    FILE_PATH = newFileName;
                }

                DateTime now = DateTime.Now;
                string nowStr = now.ToString("dd/MM/yyyy HH:mm:ss.fff");

                // The console echo happens before any file work, so it is shown even if the file
                // write then fails.
                if (writeToconsole)
                {
                    Console.WriteLine(GetInfo(nowStr, str_to_write));
                }

                if (!Directory.Exists(Path.GetDirectoryName(FILE_PATH)) && Path.GetDirectoryName(FILE_PATH) != "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FILE_PATH));
                }

                if (!File.Exists(FILE_PATH))
                {
                    fs = new FileStream(FILE_PATH, FileMode.Create, FileAccess.Write, FileShare.Read);
                    fs.Close();
                }

                fs = new FileStream(FILE_PATH, FileMode.Append, FileAccess.Write, FileShare.Read);

                if (!Unlimited_Length && fs.Length > MaxFileLength)
                {
                    fs.Close();
                    File.Delete(FILE_PATH);
                    fs = new FileStream(FILE_PATH, FileMode.Create, FileAccess.Write, FileShare.Read);
                    w = new StreamWriter(fs, Encoding.GetEncoding(1251));
                    // This overload's notice line has no thread id, unlike the GetInfo format used
                    // elsewhere.
                    w.WriteLine("[" + nowStr + "]Файл был удален. Превышен максимальный размер.");
                    w.Close();
                    fs.Close();
                    fs = new FileStream(FILE_PATH, FileMode.Append, FileAccess.Write, FileShare.Read);
                }

                w = new StreamWriter(fs, Encoding.GetEncoding(1251));
                w.WriteLine(GetInfo(nowStr, str_to_write));
                w.Close();
                fs.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Записывает массив данных в лог.
        /// </summary>
        /// <param name="prefix">Префикс.</param>
        /// <param name="buf">Данные для записи.</param>
        /// <param name="index">Начальный индекс.</param>
        /// <param name="length">Количество.</param>
        public static void WRITE_INFORMATION_TO_LOG_FILE(string prefix, byte[] buf, int index, int length, bool writeToconsole)
        {
            if (!AllowDebugInfo) return;

            if (!mut.WaitOne()) return;
            try
            {

                if (API.IsWindowsCE() || API.IsUnix())
                {
                    FILE_PATH = Path.Combine(FILE_PATH_PREF, FILE_NAME);
                }
                else
                {
                    FILE_PATH = FILE_NAME;
                }

                if (!Directory.Exists(Path.GetDirectoryName(FILE_PATH)) && Path.GetDirectoryName(FILE_PATH) != "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FILE_PATH));
                }

                if (!File.Exists(FILE_PATH))
                {
                    fs = new FileStream(FILE_PATH, FileMode.Create);
                    fs.Close();
                }

                // A zero length writes nothing, but the directory and an empty file have already
                // been created above.
                if (length != 0)
                {
                    // BitConverter gives hyphen-separated hex pairs. Prefix "RX " with bytes 0x01
                    // and 0xAB yields "RX length: 2  01-AB".
                    string buf_str = prefix + "length: " + length.ToString() + "  " + BitConverter.ToString(buf, index, length);

                    DateTime now = DateTime.Now;
                    string nowStr = now.ToString("dd/MM/yyyy HH:mm:ss.fff");

                    fs = new FileStream(FILE_PATH, FileMode.Append, FileAccess.Write, FileShare.Read);

                    if (!Unlimited_Length && fs.Length > MaxFileLength)
                    {
                        fs.Close();
                        File.Delete(FILE_PATH);
                        fs = new FileStream(FILE_PATH, FileMode.Create, FileAccess.Write, FileShare.Read);
                        w = new StreamWriter(fs, Encoding.GetEncoding(1251));
                        w.WriteLine(GetInfo(nowStr, "Файл был удален. Превышен максимальный размер."));
                        w.Close();
                        fs.Close();
                        fs = new FileStream(FILE_PATH, FileMode.Append, FileAccess.Write, FileShare.Read);
                    }

                    w = new StreamWriter(fs, Encoding.GetEncoding(1251));

                    w.WriteLine(GetInfo(nowStr, buf_str));
                    // Here the console echo comes after the file line and happens only when length
                    // is not zero.
                    if (writeToconsole) Console.WriteLine(GetInfo(nowStr, buf_str));

                    w.Close();
                    fs.Close();

                }
            }
            catch (Exception)
            {
            }
            finally
            {
                mut.ReleaseMutex();
            }
        }

        public static void WRITE_VIRTUAL(string str_to_write)
        {
            lock (VIRTUAL_LOG)
            {
                // Lines end in "\n" only, and the time stamped is when the line was queued, not
                // when it is flushed.
                VIRTUAL_LOG.Append(string.Format("[{0:dd/MM/yyyy HH:mm:ss.fff}] {1}\n", DateTime.Now, str_to_write));
            }
        }
        public static void FLUSH_VIRTUAL_LOG(string f_name)
        {
            
            lock (VIRTUAL_LOG)
            {

                // An empty buffer returns without touching the file.
                if (VIRTUAL_LOG.Length <= 0)
                    return;

                string FULLNAME = f_name;
                // There is no else branch: on other platforms f_name is used exactly as given.
                if (API.IsWindowsCE() || API.IsUnix())
                {
                    FULLNAME = Path.Combine(FILE_PATH_PREF, f_name);
                }
                
                StreamWriter w = null;
                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(FULLNAME)) && Path.GetDirectoryName(FULLNAME) != "")
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FULLNAME));
                    }
                    p_stream.CreateFile(FULLNAME, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
                    w = new StreamWriter(p_stream, Encoding.GetEncoding(1251));
                    
                    // The size check runs on the existing file before the new text is appended.
                    if (w.BaseStream.Length > MaxFileLength)
                    {
                        // Truncation cuts the end of the file. With the limit at 1,000,000 the
                        // first 700,000 bytes are kept and the newest older entries are lost.
                        w.BaseStream.SetLength((int)(0.7*MaxFileLength));
                    }

                    // Seeks to the end after any truncation so the new text is appended.
                    w.BaseStream.Seek(0, SeekOrigin.End);
                    // All queued lines go out in one write, encoded with code page 1251.
                    w.Write(VIRTUAL_LOG.ToString());
                }
                catch { }
                finally
                {
                    // Cleared in finally, so lines queued before a failed flush are discarded
                    // rather than retried.
                    VIRTUAL_LOG.Remove(0, VIRTUAL_LOG.Length);
                    try
                    {
                        if(w != null)    
                            w.Close(); /*  w == null   при неудачной попытке доступа к файлу */
                    }
                    catch { }
                }
            }
        }
        #endregion

        #region Присоединённые методы

        /// <summary>
        /// Получает строку для записи в лог.
        /// </summary>
        /// <param name="time">Время.</param>
        /// <param name="info">Информация.</param>
        /// <returns>Строка.</returns>
        private static string GetInfo(string time, string info)
        {
            // Produces "[time][thread id] text", with the id of the thread making the call.
            return string.Format("[{0}][{1}] {2}", time, Thread.CurrentThread.ManagedThreadId, info);
        }

        #endregion
    }
}
