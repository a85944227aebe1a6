/*
 * Whether a buffer holds answer commands or device commands, or neither.
 */
namespace Quarerio.DM.PIKA16
{
    public enum BufferType
    {
        None = 0,
        AnswerCommands = 1,
        DeviceCommands = 2
    }
}
