/*
 * Discovery request codes; the matching replies in CommandServer use the same code with 0x80 set,
 * for example 0x03 becomes 0x83.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery.Protocol
{
    public enum CommandClient
    {
        [Settings("None")]
        None = 0x00,
        [Settings("Init")]
        Init = 0x01,
        [Settings("ReadTKList")]
        ReadTKList = 0x03,
        [Settings("DataTK")]
        DataTK = 0x05
    }
}
