namespace PlcSprint.Protocol
{
    /// <summary>
    /// Заголовок блока (unit) пакета PLC-III.
    /// </summary>
    public struct UnitHeader
    {
        public byte UMarker;
        public byte OpCode;
        public uint Vid;
    }

    /// <summary>
    /// Блок (unit) пакета PLC-III: заголовок и данные.
    /// </summary>
    public struct Unit
    {
        public UnitHeader Header;
        public byte[] Frames;
    }
}
