/*
 * Stores per-scenario statistic summaries as binary data: a version number and a record count,
 * then records of eight strings, five doubles and a count-prefixed array of observations. WriteTo
 * writes the version 3 header and returns a writer for the records. ReadFrom lazily reads version
 * 1 to 3 data and builds one result per record through a caller-supplied factory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
	public class StatisticScenarioValue
	{
		public delegate T ReadScenarioPlanValueRecordAction<out T>(string scenarioName, string objectType, string objectName,
			string dataSource, string timePeriod, string statisticCategory, string statisticType, string dataItem,
			double average, double minimum, double maximum, double halfWidth, double standardDeviation, double[] observations);
		
		public static StatisticScenarioValuesWriter WriteTo(System.IO.Stream stream, Int32 numRecords)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(3); // StatisticScenarioValue Version Number
			// The reader runs this many iterations, so exactly numRecords records must follow.
			writer.Write(numRecords);
			return new StatisticScenarioValuesWriter(writer);
		}

		public static IEnumerable<T> ReadFrom<T>(Func<System.IO.Stream> openStreamFunc, ReadScenarioPlanValueRecordAction<T> readAction)
		{
			using (System.IO.Stream stream = openStreamFunc())
			{
				// openStreamFunc must return a non-null stream, because BinaryReader's constructor
				// throws ArgumentNullException on null.
				using (BinaryReader reader = new BinaryReader(stream))
				{
					int version = reader.ReadInt32();
					int numRecords = reader.ReadInt32();

					var streamCache = new CollectibleStringCache();
                    
                    for (int i = 0; i < numRecords; i++)
					{
						// Version 1 has no scenario name (read as null), and versions 1 and 2 have
						// no time period (read as empty). For example, a version 2 record reads
						// the scenario name, then goes straight from data source to statistic
						// category.
						string scenarioName = version >= 2 ? reader.ReadString() : null;
						string objectType = reader.ReadString();
						string objectName = reader.ReadString();
						string dataSource = reader.ReadString();
						string timePeriod = version >= 3 ? reader.ReadString() : string.Empty;
						string statisticCategory = reader.ReadString();
						string statisticType = reader.ReadString();
						string dataItem = reader.ReadString();
						double average = reader.ReadDouble();
						double minimum = reader.ReadDouble();
						double maximum = reader.ReadDouble();
						double halfWidth = reader.ReadDouble();
						double standardDeviation = reader.ReadDouble();
						double[] observations = null;
						int count = reader.ReadInt32();
						// A zero or negative count leaves observations null, so an empty array
						// written by WriteRecord comes back as null.
						if (count > 0)
						{
							observations = new double[count];
							for (int i1 = 0; i1 < count; i1++)
							{
								observations[i1] = reader.ReadDouble();
							}
						}
						yield return readAction(streamCache.Get(scenarioName), streamCache.Get(objectType), streamCache.Get(objectName), streamCache.Get(dataSource), streamCache.Get(timePeriod), streamCache.Get(statisticCategory), streamCache.Get(statisticType), streamCache.Get(dataItem), average, minimum, maximum, halfWidth, standardDeviation, observations);
                    }
				}
            }
		}
	}

	public struct StatisticScenarioValuesWriter : IDisposable
	{
		private readonly BinaryWriter _writer;

		internal StatisticScenarioValuesWriter(BinaryWriter writer) 
		{
			_writer = writer;
		}

		public void WriteRecord(string scenarioName, string objectType, string objectName, string dataSource, string timePeriod, string statisticCategory, string statisticType, string dataItem, double average, double minimum, double maximum, double halfWidth, double standardDeviation, double[] observations)
		{
			// Fields are written in the version 3 read order. The strings must not be null, since
			// BinaryWriter.Write(string) rejects null.
			_writer.Write(scenarioName);
			_writer.Write(objectType);
			_writer.Write(objectName);
			_writer.Write(dataSource);
			_writer.Write(timePeriod);
			_writer.Write(statisticCategory);
			_writer.Write(statisticType);
			_writer.Write(dataItem);
			_writer.Write(average);
			_writer.Write(minimum);
			_writer.Write(maximum);
			_writer.Write(halfWidth);
			_writer.Write(standardDeviation);
			// A null observation array is stored as a zero count, the same as an empty one.
			if (observations == null)
				_writer.Write(0);
            else
			{
				_writer.Write(observations.Length);
				for (int i = 0; i < observations.Length; i++)
				{
					_writer.Write(observations[i]);
				}
            }
		}

		public void Dispose()
		{
			_writer.Dispose();
		}
	}
}
