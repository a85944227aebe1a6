using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    public class ProtocolCommon
    {
        /// <summary>
        /// Вычисление количества байтов, необходимых для размещения битов ТС.
        /// </summary>
        /// <param name="countTS">Количество БИТ ТС</param>
        /// <returns>Количество байтов, необходимых для размещения битов ТС</returns>
        public static byte GetCountBytesForTS(byte countTS)
        {
            // Rounds up: 8 signals need 1 byte, 9 need 2, 0 need 0.
            byte countBytes = (byte)(countTS / 8);
            if ((countTS % 8) != 0) countBytes++;

            return countBytes;
        }

        /// <summary>
        /// Метод определения - получен ли полной пакет.
        /// </summary>
        /// <param name="receivedData">Полученные данные.</param>
        /// <param name="receivedCount">Длина полученных данных.</param>
        /// <param name="dataSize">Длина пакета.</param>
        /// <returns>Признак получения полного пакета.</returns>
        public static bool ComleteReceive(ref byte[] receivedData, ref int receivedCount, out int dataSize)
        {
            dataSize = 0;

            // Both header bytes (code and body length) must arrive before the frame size is known.
            if (receivedCount < 2) return false;                        // Получено недостаточно контрольных данных пакета

            // Frame length is the body length plus the two header bytes; a length byte of 5 gives
            // 7.
            dataSize = receivedData[1] + 2;
            if (receivedCount < dataSize) return false;                 // Получены не все данные

            // Trims receivedCount to one frame so bytes of a following frame are not counted as
            // part of this one.
            receivedCount = dataSize;
            return true;
        }
    }
}
