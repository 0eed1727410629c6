/*
 * Immutable pair of a report's raw bytes and the source name it was produced from, as stored by
 * TableReportStore.
 */
namespace App.Definitions
{
	internal readonly struct TableData
	{
		public TableData(byte[] ringBufferRecordData, string interpretedName)
		{
			data = ringBufferRecordData;
			sourceName = interpretedName;
		}

		public byte[] GetData()
        {
			return data;
        }

		public string GetSourceName()
        {
			return sourceName;
        }

		private readonly byte[] data;
		private readonly string sourceName;
	}
}
