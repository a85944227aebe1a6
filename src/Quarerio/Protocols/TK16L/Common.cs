/*
 * Decides whether a receive buffer already holds one whole TK16L packet: a 4-byte header whose
 * bytes 2-3 give the body length, then the body.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16L {
	public static class Common {
		public static bool ClientComleteReceive(ref byte[] receivedData, ref int receivedCount, out int dataSize) {
			dataSize = 0;
			if (receivedCount < 4)
				return false;
			// The client reads the length high byte first, so header 00 01 00 06 means a 10-byte
			// packet.
			dataSize = DataUtils.DataToUInt16(receivedData, 2);
			// ответ
			dataSize = dataSize + 4;
			if (receivedCount < dataSize) {
				return false;
			}
			return true;
		}

		public static bool ServerComleteReceive(ref byte[] receivedData, ref int receivedCount, out int dataSize) {
			dataSize = 0;
			if (receivedCount < 4)
				return false;
			// The server reads the length low byte first, so 06 00 here means 6.
			dataSize = DataUtils.DataToUInt16(receivedData, 2, false);
			// ответ
			dataSize = dataSize + 4;
			if (receivedCount < dataSize) {
				return false;
			}
			return true;
		}
	}
}
