/*
 * A link state together with arrays of TS, TIT and TIR values.
 */
namespace Quarerio.DM.PIKA16.Protocol
{
    public struct StatePIKA16
    {
        public StateLink StateLink;
        public ValueTS[] ValuesTS;
        public ValueTIT[] ValuesTIT;
        public ValueTIR[] ValuesTIR;
    }
}
