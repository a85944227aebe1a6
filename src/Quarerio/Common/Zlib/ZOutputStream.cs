using System;
using System.IO;
using System.IO.Compression;

namespace Quarerio.Common.Zlib
{
    /// <summary>
    /// Поток zlib (RFC 1950) поверх выходного потока. Без уровня сжатия поток распаковывает:
    /// записанные в него сжатые данные после Complete дают в выходном потоке исходные байты. С
    /// уровнем сжатия поток сжимает: заголовок 78 xx, данные deflate и adler32 старшим байтом
    /// вперёд.
    /// </summary>
    public class ZOutputStream
    {
        private readonly Stream _out;
        private readonly bool _compress;
        private readonly int _level;
        private readonly MemoryStream _input;
        private DeflateStream _deflate;
        private long _adler = 1L;
        private bool _written;
        private bool _completed;
        private readonly Adler32 _adler32 = new Adler32();

        /// <summary>
        /// Распаковка в выходной поток.
        /// </summary>
        public ZOutputStream(Stream outStream)
        {
            _out = outStream;
            _input = new MemoryStream();
        }

        /// <summary>
        /// Сжатие в выходной поток с уровнем 0..9.
        /// </summary>
        public ZOutputStream(Stream outStream, int level)
        {
            _out = outStream;
            _compress = true;
            _level = level;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_completed)
                throw new ZStreamException("Write after Complete");

            if (!_compress)
            {
                _input.Write(buffer, offset, count);
                return;
            }

            if (_deflate == null)
            {
                WriteHeader();
                _deflate = new DeflateStream(_out, GetCompressionLevel(), true);
            }
            if (count > 0)
            {
                _deflate.Write(buffer, offset, count);
                _adler = _adler32.adler32(_adler, buffer, offset, count);
                _written = true;
            }
        }

        /// <summary>
        /// Завершает поток: при сжатии дописывает конец данных deflate и adler32, при распаковке
        /// разбирает накопленные данные и пишет результат в выходной поток.
        /// </summary>
        public void Complete()
        {
            if (_completed)
                return;
            _completed = true;

            if (_compress)
                CompleteDeflate();
            else
                CompleteInflate();
            _out.Flush();
        }

        /// <summary>
        /// Завершает поток, если Complete не вызывался, и закрывает выходной поток.
        /// </summary>
        public void Close()
        {
            try
            {
                Complete();
            }
            finally
            {
                _out.Close();
            }
        }

        private void CompleteDeflate()
        {
            if (_deflate == null)
            {
                WriteHeader();
                _deflate = new DeflateStream(_out, GetCompressionLevel(), true);
            }
            _deflate.Close();
            // A stream that got no data writes nothing on close; the empty final fixed block
            // keeps the output a valid zlib stream.
            if (!_written)
            {
                _out.WriteByte(0x03);
                _out.WriteByte(0x00);
            }
            _out.WriteByte((byte)((_adler >> 24) & 0xFF));
            _out.WriteByte((byte)((_adler >> 16) & 0xFF));
            _out.WriteByte((byte)((_adler >> 8) & 0xFF));
            _out.WriteByte((byte)(_adler & 0xFF));
        }

        private void CompleteInflate()
        {
            byte[] data = _input.ToArray();
            if (data.Length < 6)
                throw new ZStreamException("incorrect data length");

            int cmf = data[0];
            int flg = data[1];
            if ((cmf & 0x0F) != 8)
                throw new ZStreamException("unknown compression method");
            if (((cmf << 8) | flg) % 31 != 0)
                throw new ZStreamException("incorrect header check");
            if ((flg & 0x20) != 0)
                throw new ZStreamException("need dictionary");

            int trailer = data.Length - 4;
            long expected = ((long)data[trailer] << 24) | ((long)data[trailer + 1] << 16) |
                            ((long)data[trailer + 2] << 8) | data[trailer + 3];

            long adler = 1L;
            byte[] block = new byte[4096];
            try
            {
                using (DeflateStream inflate = new DeflateStream(new MemoryStream(data, 2, trailer - 2), CompressionMode.Decompress))
                {
                    int read;
                    while ((read = inflate.Read(block, 0, block.Length)) > 0)
                    {
                        _out.Write(block, 0, read);
                        adler = _adler32.adler32(adler, block, 0, read);
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                throw new ZStreamException(ex.Message);
            }

            if (adler != expected)
                throw new ZStreamException("incorrect data check");
        }

        private void WriteHeader()
        {
            // CMF 0x78: deflate with a 32K window. FLG carries the level class, and the two bytes
            // read as a big-endian number are a multiple of 31.
            int flg;
            if (_level >= 7 || _level < 0)
                flg = 0xDA;
            else if (_level == 6)
                flg = 0x9C;
            else if (_level >= 2)
                flg = 0x5E;
            else
                flg = 0x01;
            _out.WriteByte(0x78);
            _out.WriteByte((byte)flg);
        }

        private CompressionLevel GetCompressionLevel()
        {
            if (_level == 0)
                return CompressionLevel.NoCompression;
            if (_level >= 1 && _level <= 5)
                return CompressionLevel.Fastest;
            return CompressionLevel.Optimal;
        }
    }
}
