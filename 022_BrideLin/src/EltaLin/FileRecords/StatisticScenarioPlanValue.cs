/*
 * Stores statistic plan values as binary data: a version number and a record count, then records
 * made of seven strings and one double in a fixed order. WriteTo writes the header and returns a
 * writer for the records. ReadFrom lazily reads the records back and hands each record's fields to
 * a caller-supplied factory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
	public class StatisticScenarioPlanValues 
	{
		public delegate T ReadScenarioPlanValueRecordAction<out T>(string objectType, string objectName, string dataSource, string timePeriod, string statisticCategory, string statisticType, string dataItem, double value);

		public static StatisticScenarioPlanValuesWriter WriteTo(System.IO.Stream stream, Int32 numRecords)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(2); // StatisticScenarioPlanValue Version Number
			// Readers loop exactly this many times, so the caller must write numRecords records
			// through the returned writer.
			writer.Write(numRecords);
			return new StatisticScenarioPlanValuesWriter(writer);
		}

		public static IEnumerable<T> ReadFrom<T>(Func<System.IO.Stream> openStreamFunc, ReadScenarioPlanValueRecordAction<T> readAction)
		{
			// This runs only once enumeration starts, and the stream is disposed when enumeration
			// finishes or is abandoned. A null stream yields an empty sequence.
			using (System.IO.Stream stream = openStreamFunc())
			{
				if (stream != null)
                {
					using (BinaryReader reader = new BinaryReader(stream))
					{
						int version = reader.ReadInt32();
						int numRecords = reader.ReadInt32();

						var streamCache = new CollectibleStringCache();
                        
                        for (int i = 0; i < numRecords; i++)
						{
							string objectType = reader.ReadString();
							string objectName = reader.ReadString();
							string dataSource = reader.ReadString();
							// Version 1 data carries no time period, so that field reads as an
							// empty string.
							string timePeriod = version >= 2 ? reader.ReadString() : string.Empty;
							string statisticCategory = reader.ReadString();
							string statisticType = reader.ReadString();
							string dataItem = reader.ReadString();
							double value = reader.ReadDouble();
							// Every string goes through the same cache instance for this read
							// before it reaches readAction.
							yield return readAction(streamCache.Get(objectType), streamCache.Get(objectName), streamCache.Get(dataSource), streamCache.Get(timePeriod), streamCache.Get(statisticCategory), streamCache.Get(statisticType), streamCache.Get(dataItem), value);
						}
					}
				}
            }
		}
	}

	public struct StatisticScenarioPlanValuesWriter : IDisposable
	{
		private readonly BinaryWriter _writer;

		internal StatisticScenarioPlanValuesWriter(BinaryWriter writer)
		{
			_writer = writer;
		}

		public void WriteRecord(string objectType, string objectName, string dataSource, string timePeriod, string statisticCategory, string statisticType, string dataItem, double value)
		{
			// The field order must match the order in which ReadFrom reads version 2 records.
			_writer.Write(objectType);
			_writer.Write(objectName);
			_writer.Write(dataSource);
			_writer.Write(timePeriod);
			_writer.Write(statisticCategory);
			_writer.Write(statisticType);
			_writer.Write(dataItem);
			_writer.Write(value);
		}

        public void Dispose()
        {
			_writer.Dispose();
        }
    }
}
