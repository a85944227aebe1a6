/*
 * Result codes for channel requests: 0x00 is success, 0x01 to 0x05 name specific link, init, route
 * and answer-timeout failures, and 0xFF is a generic failure.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Channel.Protocol
{
    public enum ErrorCode
    {
        [Settings("OK")]
        OK              = 0x00,
        [Settings("LinkError")]
        LinkError       = 0x01,
        [Settings("InitNotExist")]
        InitNotExist    = 0x02,
        [Settings("RouteNotExist")]
        RouteNotExist   = 0x03,
        [Settings("RouteUnknown")]
        RouteUnknown    = 0x04,
        [Settings("AnswerTimeout")]
        AnswerTimeout = 0x05,
        [Settings("Fail")]
        Fail            = 0xFF
    }
}
