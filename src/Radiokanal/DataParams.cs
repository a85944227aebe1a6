using System;
using Quarerio.Public;
using Radiokanal.Protocol;

namespace Radiokanal
{
    /// <summary>
    /// Параметры буферизированных данных, резерв На прием на сервере.
    /// </summary>
    public class DataParams
    {
        public ProtocolType ProtocolType;           //< Тип протокола.
        public byte         Version;                //< Версия протокола.
        public byte[]       Data;                   //< Данные.
        public Stopwatch    Timeout;                //< Таймер врениени хранения данных.

        public DataParams()
        {
            // The stopwatch starts at construction, so Timeout measures how long the buffered data
            // has been held.
            Timeout = Stopwatch.StartNew();
        }
    }
}
