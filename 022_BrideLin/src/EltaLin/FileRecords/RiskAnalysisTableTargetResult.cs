/*
 * Holds one risk-analysis result for a table target: two names, a row number, a values array, a
 * bounds-observation array and two summary numbers. It writes them as two strings, the row number,
 * a count-prefixed double array, a count-prefixed sbyte array and two doubles, and reads the same
 * sequence back. Reading passes both names through a string cache supplied by the caller, so
 * results from one read share name instances.
 */
using System.IO;

namespace EltaLin.FileRecords
{
    public class RiskAnalysisTableTargetResult
    {
        private readonly string _tableName;
        private readonly string _targetName;
        private readonly int _rowNumber;
        private readonly double[] _values;
        private readonly sbyte[] _boundsObservations;
        private readonly double _expectedValue;
        private readonly double _withinBoundsProbability;

        /// <summary>
        /// The arrays are stored by reference, so later changes to them show through the getters.
        /// </summary>
        public RiskAnalysisTableTargetResult(string tableName, string targetName, int rowNumber, double[] orderedValues, sbyte[] boundsObservations, double expectedValue, double withinBoundsProbability)
        {
            _tableName = tableName;
            _targetName = targetName;
            _rowNumber = rowNumber;
            _values = orderedValues;
            _boundsObservations = boundsObservations;
            _expectedValue = expectedValue;
            _withinBoundsProbability = withinBoundsProbability;
        }

        public string TableName => _tableName;
        public string TargetName => _targetName;
        public int RowNumber => _rowNumber;
        public double[] Values => _values;
        public sbyte[] BoundsObservations => _boundsObservations;
        public double ExpectedValue => _expectedValue;
        public double WithinBoundsProbability => _withinBoundsProbability;

        internal void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(_tableName ?? string.Empty);
            writer.Write(_targetName ?? string.Empty);
            writer.Write(_rowNumber);
            // A null array is written as count 0. Any count of 0 reads back as null, so an empty
            // array does not come back as empty.
            writer.Write(_values == null ? 0 : _values.Length);
            if (_values != null)
            {
                foreach (var value in _values)
                {
                    writer.Write(value);
                }
            }
            writer.Write(_boundsObservations == null ? 0 : _boundsObservations.Length);
            if (_boundsObservations != null)
            {
                foreach (var boundsObservation in _boundsObservations)
                {
                    // Each sbyte takes one byte in the stream.
                    writer.Write(boundsObservation);
                }
            }
            writer.Write(_expectedValue);
            writer.Write(_withinBoundsProbability);
        }

        internal static RiskAnalysisTableTargetResult CreateFromBinary(BinaryReader reader, CollectibleStringCache stringCache)
        {
            var tableName = reader.ReadString();
            var targetName = reader.ReadString();
            var rowNumber = reader.ReadInt32();
            var numValues = reader.ReadInt32();
            double[] orderedValues = null;
            // A count of zero or less skips the loop and leaves the array null.
            if (numValues > 0)
            {
                orderedValues = new double[numValues];
                for(var i = 0; i < numValues; i++)
                    orderedValues[i] = reader.ReadDouble();
            }
            var numBoundsObs = reader.ReadInt32();
            sbyte[] boundsObservations = null;
            if (numBoundsObs > 0)
            {
                boundsObservations = new sbyte[numBoundsObs];
                for (var i = 0; i < numBoundsObs; i++)
                    boundsObservations[i] = reader.ReadSByte();
            }
            var expectedValue = reader.ReadDouble();
            var withinBoundsProbability = reader.ReadDouble();

            // Names are passed through the cache only after every field has been read. The caller
            // shares one cache across all results in the stream.
            tableName = stringCache.Get(tableName);
            targetName = stringCache.Get(targetName);
            return new RiskAnalysisTableTargetResult(
                tableName,
                targetName,
                rowNumber,
                orderedValues,
                boundsObservations,
                expectedValue,
                withinBoundsProbability);
        }
    }
}
