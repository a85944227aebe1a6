namespace RemoteAdmin.Public
{
	/// <summary>
	/// Контрольная сумма файлов RemoteAdmin: CRC-32 (отражённый полином CRC_CCITT32 = 0xEDB88320,
	/// начальное значение и финальный XOR 0xFFFFFFFF).
	/// </summary>
	public static class CRC
	{
		private static readonly uint[] _table = CreateTable((uint)CRCPolynomial.CRC_CCITT32);

		public static uint GenerateChecksum(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			if (data != null)
			{
				for (int i = 0; i < data.Length; i++)
					crc = _table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}

		private static uint[] CreateTable(uint polynomial)
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint value = i;
				for (int bit = 0; bit < 8; bit++)
					value = (value & 1) != 0 ? (value >> 1) ^ polynomial : value >> 1;
				table[i] = value;
			}
			return table;
		}
	}
}
