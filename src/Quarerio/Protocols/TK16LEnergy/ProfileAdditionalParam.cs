namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Sizes in the encoding of a profile's additional values: SetType is the number of bytes of
    /// the length prefix of the library object set (ServerCommand writes it with 2).
    /// </summary>
    public enum ProfileAdditionalParam : byte
    {
        SetType = 2,
    }
}
