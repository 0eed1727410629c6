/*
 * A base counter and five configuration counters, all 64-bit unsigned and zero by default.
 */
namespace Csv
{
    internal struct CounterSet
    {
        public ulong BaseCounter;
        public ulong ConfigCounterA;
        public ulong ConfigCounterB;
        public ulong ConfigCounterC;
        public ulong ConfigCounterD;
        public ulong ConfigCounterE;
    }
}
