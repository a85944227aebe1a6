/*
 * Stores a holiday as a day and month only, with no year, so it matches the same date every year.
 */
namespace PlcSprint.Protocol
{
    public struct SprintHoliDay
    {
        public byte Day;
        public byte Month;
    }
}
