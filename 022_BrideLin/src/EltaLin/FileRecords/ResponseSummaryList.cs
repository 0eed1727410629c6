/*
 * Serializes lists of response statistics, with or without a scenario name per entry, as an int
 * version, a count, then the entries in order. Writing always uses version 3, where observations
 * are a count followed by doubles. Reading also accepts version 1 with no observations, and
 * version 2 with observations as a JSON array string. The scenario subclass writes its name ahead
 * of the base fields and reads it back in the same place, so each list must be read with its
 * matching entry type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
    public class ResponseSummaryList : List<ResponseSummary>
    {
        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(3);//version
            writer.Write(Count);
            foreach (var responseSummary in this)
            {
                responseSummary.WriteToBinary(writer);
            }
        }

        public void ReadFromBinary(BinaryReader reader, string originalPath)
        {
            var version = reader.ReadInt32();
            // A version 1 file whose path contains "ResponseResultsWithObs" is read as version 2,
            // that is, as holding a JSON observations string. originalPath is only looked at when
            // the header says version 1.
            if (version == 1 && originalPath.Contains("ResponseResultsWithObs"))
                version = 2;
            var count = reader.ReadInt32();
            Capacity = count;
            for (var i = 0; i < count; i++)
            {
                Add(ResponseSummary.CreateFromBinary(reader, version));
            }
        }
    }

    /// <summary>
    /// Same header and version handling as ResponseSummaryList, but each entry starts with a
    /// scenario name.
    /// </summary>
    public class ScenarioResponseSummaryList : List<ScenarioResponseSummary>
    {
        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(3);//version
            writer.Write(Count);
            foreach (var responseSummary in this)
            {
                responseSummary.WriteToBinary(writer);
            }
        }

        public void ReadFromBinary(BinaryReader reader, string originalPath)
        {
            var version = reader.ReadInt32();
            if (version == 1 && originalPath.Contains("ResponseResultsWithObs"))
                version = 2;
            var count = reader.ReadInt32();
            Capacity = count;
            for (var i = 0; i < count; i++)
            {
                Add(ScenarioResponseSummary.CreateFromBinary(reader, version));
            }
        }
    }

    public class ResponseSummary
    {
        public string ResponseName { get; set; }
        public double Average { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double HalfWidth { get; set; }
        public double Median { get; set; }

        /// <summary>
        /// Example: Average 10 and HalfWidth 2 give an interval from 8 to 12.
        /// </summary>
        public double AverageConfidenceIntervalStart => Average - HalfWidth;
        public double AverageConfidenceIntervalEnd => Average + HalfWidth;


        public double LowerPercentile { get; set; }
        public double LowerPercentileConfidenceIntervalStart { get; set; }
        public double LowerPercentileConfidenceIntervalEnd { get; set; }
        public double UpperPercentile { get; set; }
        public double UpperPercentileConfidenceIntervalStart { get; set; }
        public double UpperPercentileConfidenceIntervalEnd { get; set; }

        public double[] Observations {get; set; }

        protected internal virtual void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(ResponseName ?? string.Empty);
            writer.Write(Average);
            writer.Write(Minimum);
            writer.Write(Maximum);
            writer.Write(HalfWidth);
            writer.Write(Median);
            writer.Write(LowerPercentile);
            writer.Write(LowerPercentileConfidenceIntervalStart);
            writer.Write(LowerPercentileConfidenceIntervalEnd);
            writer.Write(UpperPercentile);
            writer.Write(UpperPercentileConfidenceIntervalStart);
            writer.Write(UpperPercentileConfidenceIntervalEnd);
            // A null array is written as count 0, so under version 3 it reads back as an empty
            // array, not null.
            if (Observations != null)
            {
                writer.Write(Observations.Length);
                foreach (var observation in Observations)
                {
                    writer.Write(observation);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        internal static ResponseSummary CreateFromBinary(BinaryReader reader, int version)
        {
            var ret = new ResponseSummary();
            ret.ReadFromBinary(reader, version);
            return ret;
        }

        /// <summary>
        /// The field order must match WriteToBinary exactly. The subclass depends on it by reading
        /// its own prefix first and then calling this method.
        /// </summary>
        protected internal virtual void ReadFromBinary(BinaryReader reader, int version)
        {
            ResponseName = reader.ReadString();
            Average = reader.ReadDouble();
            Minimum = reader.ReadDouble();
            Maximum = reader.ReadDouble();
            HalfWidth = reader.ReadDouble();
            Median = reader.ReadDouble();
            LowerPercentile = reader.ReadDouble();
            LowerPercentileConfidenceIntervalStart = reader.ReadDouble();
            LowerPercentileConfidenceIntervalEnd = reader.ReadDouble();
            UpperPercentile = reader.ReadDouble();
            UpperPercentileConfidenceIntervalStart = reader.ReadDouble();
            UpperPercentileConfidenceIntervalEnd = reader.ReadDouble();
            // Version 2 stores observations as a JSON string, e.g. "[1.5,2.0]" becomes an array of
            // two doubles.
            if (version == 2)
            {
                var observationsAsString = reader.ReadString();
                if (observationsAsString != null)
                {
                    Observations = Newtonsoft.Json.JsonConvert.DeserializeObject<double[]>(observationsAsString);
                }
                else
                {
                    Observations = new double[0];
                }
            }
            else if (version == 3)
            {
                // Version 3 stores a count and then that many doubles. Any other version,
                // including 1, leaves Observations untouched, which is null for a new instance.
                var count = reader.ReadInt32();
                Observations = new double[count];
                for (var i = 0; i < count; i++)
                {
                    Observations[i] = reader.ReadDouble();
                }
            }
        }
    }

    public class ScenarioResponseSummary : ResponseSummary
    {
        public string ScenarioName { get; set; }

        protected internal override void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(ScenarioName ?? string.Empty);
            base.WriteToBinary(writer);
        }

        /// <summary>
        /// The new modifier hides the base factory so the list builds the subclass. Its overridden
        /// ReadFromBinary then reads the scenario name before the base fields.
        /// </summary>
        internal static new ScenarioResponseSummary CreateFromBinary(BinaryReader reader, int version)
        {
            var ret = new ScenarioResponseSummary();
            ret.ReadFromBinary(reader, version);
            return ret;
        }

        protected internal override void ReadFromBinary(BinaryReader reader, int version)
        {
            ScenarioName = reader.ReadString();
            base.ReadFromBinary(reader, version);
        }
    }
}
