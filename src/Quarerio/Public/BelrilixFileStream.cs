using System;
using System.IO;

namespace Quarerio.Public
{
    /// <summary>
    /// Поток над файлом, открываемым в режимах FileModeEx/FileAccessEx/FileShareEx.
    /// Один экземпляр можно открывать (CreateFile) и закрывать (Close) многократно.
    /// </summary>
    public class BelrilixFileStream : Stream
    {
        private FileStream _file;

        public BelrilixFileStream()
        {
        }

        /// <summary>
        /// Открыть файл: на запись - с созданием, если его нет; на чтение - только существующий.
        /// </summary>
        public BelrilixFileStream(string fileName, FileAccessEx access)
            : this(fileName, (access & FileAccessEx.Write) != 0 ? FileModeEx.OpenAlways : FileModeEx.OpenExisting,
                   access, FileShareEx.Read)
        {
        }

        public BelrilixFileStream(string fileName, FileModeEx mode, FileAccessEx access, FileShareEx share)
        {
            CreateFile(fileName, mode, access, share);
        }

        /// <summary> Открыть файл (открытый ранее закрывается) </summary>
        public void CreateFile(string fileName, FileModeEx mode, FileAccessEx access, FileShareEx share)
        {
            // Reopening on the same instance releases the previous handle first, so no FileStream
            // is left open behind it.
            if (_file != null)
                Close();
            // FileShareEx is cast straight to FileShare, so its values must match FileShare bit
            // for bit.
            _file = new FileStream(fileName, ToFileMode(mode), ToFileAccess(access), (FileShare)share);
        }

        public static bool Exists(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary> Файл открыт </summary>
        public bool IsOpen
        {
            get { return _file != null; }
        }

        #region Stream

        public override bool CanRead
        {
            // The Can properties report false while no file is open instead of throwing, unlike
            // the members that go through OpenFile.
            get { return _file != null && _file.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _file != null && _file.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _file != null && _file.CanWrite; }
        }

        public override long Length
        {
            get { return OpenFile.Length; }
        }

        public override long Position
        {
            get { return OpenFile.Position; }
            set { OpenFile.Position = value; }
        }

        public override void Flush()
        {
            OpenFile.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return OpenFile.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            OpenFile.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return OpenFile.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            OpenFile.SetLength(value);
        }

        protected override void Dispose(bool disposing)
        {
            // After Dispose _file is null, so IsOpen is false and CreateFile can open a file again
            // on the same instance.
            if (disposing && _file != null)
            {
                _file.Dispose();
                _file = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        private FileStream OpenFile
        {
            get
            {
                if (_file == null)
                    throw new ObjectDisposedException("BelrilixFileStream", "Файл не открыт");
                return _file;
            }
        }

        private static FileMode ToFileMode(FileModeEx mode)
        {
            switch (mode)
            {
                case FileModeEx.CreateNew: return FileMode.CreateNew;
                case FileModeEx.CreateAlways: return FileMode.Create;
                case FileModeEx.OpenAlways: return FileMode.OpenOrCreate;
                case FileModeEx.TruncateExisting: return FileMode.Truncate;
                // Any other mode, including OpenExisting, opens only an existing file and fails if
                // it is missing.
                default: return FileMode.Open;
            }
        }

        private static FileAccess ToFileAccess(FileAccessEx access)
        {
            // All overrides every other flag and always gives ReadWrite.
            if ((access & FileAccessEx.All) != 0)
                return FileAccess.ReadWrite;
            // Execute counts as read access, and a value with no access flags at all also ends up
            // as Read.
            bool read = (access & (FileAccessEx.Read | FileAccessEx.Execute)) != 0;
            bool write = (access & FileAccessEx.Write) != 0;
            if (read && write)
                return FileAccess.ReadWrite;
            return write ? FileAccess.Write : FileAccess.Read;
        }
    }
}
