/*
 * Names three encryption key choices with implicit values 0, 1 and 2, each with a Settings string.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public enum EncryptKey
    {
        [Settings("")]
        NoEncrypt,
        [Settings("User")]
        User,
        [Settings("Admin")]
        Admin
    }
}
