using System.IO;

namespace Quarerio.Common.Zlib
{
    /// <summary>
    /// Ошибка данных потока zlib.
    /// </summary>
    public class ZStreamException : IOException
    {
        public ZStreamException(string message)
            : base(message)
        {
        }
    }
}
