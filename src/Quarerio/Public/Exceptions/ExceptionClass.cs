/*
 * Numbers the areas an exception can be classed under, from 1 to 15; no member is zero, so
 * default(ExceptionClass) matches none of them.
 */
namespace Quarerio.Public.Exceptions
{
    public enum ExceptionClass
    {
        Port = 1,
        Meter = 2,
        Protocol = 3,
        MeterData = 4,
        FileIO = 5,
        FTP = 6,
        Socket = 7,
        CancelAction = 8,
        ServerIP485 = 9,
        Settings = 10,
        Kernel = 11,
        PollProcedure = 12,
        Corus = 13,
        TK16lClient = 14,
        DriverUK = 15
    }
}
