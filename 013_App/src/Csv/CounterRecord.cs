/*
 * Plain counter fields: two long sample values and lane settings that mix uint with nuint, whose
 * size follows the process bitness.
 */
namespace Csv
{
    internal struct CounterRecord
    {
        public long SampleTicks;
        public long SampleOffset;
        public uint LaneIndex;
        public nuint LaneBase;
        public nuint LaneLimit;
        public uint LaneWidth;
        public nuint LaneStride;
        public uint LaneDepth;
        public uint LaneCount;
    }
}
