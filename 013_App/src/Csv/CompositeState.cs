/*
 * Embeds a counter record and a counter set by value, plus four native-width buffer positions.
 */
namespace Csv
{
    internal struct CompositeState
    {
        public CounterRecord Counters;
        public CounterSet Keys;
        public nuint BufferStart;
        public nuint BufferEnd;
        public nuint BufferCursor;
        public nuint BufferMark;
    }
}
