/*
 * Reads periodic statistic and resource capacity records from binary data as lazily yielded DTOs,
 * passing an optional writer on to the record reader. Each Stream overload wraps its input in a
 * BinaryReader and, only when an output stream is given, a BinaryWriter, then forwards to the
 * BinaryReader overload for the same record type. Each BinaryReader overload fills a per-call
 * builder with the start time, the caller's filter and a new ExportContext. It then hands that
 * builder's Create and Matches methods, with a CallSiteCache value setter, to
 * TableRecordReaders.ReadRecords. Every method is an iterator, so no stream is wrapped and no
 * builder is made until enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Services;
using Helpers;

namespace RecordExport
{
	internal static partial class RecordExporter
	{
		/// <summary>
		/// Yields output statistic records built by an OutputQueryState whose Create and Matches
		/// methods ReadRecords calls for each record.
		/// </summary>
		public static IEnumerable<BrideLin.DTO.PeriodicOutputStatisticRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime cutoff, Func<BrideLin.DTO.PeriodicOutputStatisticRecordDTO, bool> filter, BinaryWriter writer)
		{
			// The state is created inside the iterator, so each enumeration of the result gets its
			// own state, filter and converter.
			OutputQueryState state = new OutputQueryState();
			state.ScenarioStartTime = cutoff;
			state.Filter = filter;
			state.Converter = new ExportContext();
			IEnumerable<BrideLin.DTO.PeriodicOutputStatisticRecordDTO> records = TableRecordReaders.ReadRecords<BrideLin.DTO.PeriodicOutputStatisticRecordDTO>(
				reader,
				null,
				new TableRecordReaders.StationFactory<BrideLin.DTO.PeriodicOutputStatisticRecordDTO>(state.Create),
				new TableRecordReaders.ExpressionValueSetter<BrideLin.DTO.PeriodicOutputStatisticRecordDTO>(CallSiteCache.Instance.AddPeriodicOutputExpressionValue),
				new TableRecordReaders.RecordFilter<BrideLin.DTO.PeriodicOutputStatisticRecordDTO>(state.Matches),
				writer);
			// Re-yielding keeps the method lazy: nothing above runs before the first MoveNext.
			foreach(BrideLin.DTO.PeriodicOutputStatisticRecordDTO record in records)
			{
				yield return record;
			}
		}

		/// <summary>
		/// Owns the reader and any writer it creates. Leaving the using blocks, on completion or
		/// when the caller disposes the enumeration early, disposes the enumerator, reader and
		/// writer, which also closes readStream and writeStream.
		/// </summary>
		public static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> ReadConstraintRecords(Stream readStream, DateTime startTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> filter, Stream writeStream)
		{
			BinaryWriter dataWriter = null;
			// With a null writeStream, dataWriter stays null; using accepts null, and the Binary
			// overload receives a null writer.
			if(writeStream != null) dataWriter = new BinaryWriter(writeStream);
			using(dataWriter)
			using(BinaryReader reader = new BinaryReader(readStream))
			using(IEnumerator<BrideLin.DTO.PeriodicStateStatisticRecordDTO> enumerator = ReadConstraintRecordsBinary(reader, startTime, filter, dataWriter).GetEnumerator())
			{
				while(enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		/// <summary>
		/// Same flow as the output overload, with a PeriodicStateStatisticRecordBuilder supplying
		/// Create and Matches.
		/// </summary>
		public static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> filter, BinaryWriter writer)
		{
			PeriodicStateStatisticRecordBuilder state = new PeriodicStateStatisticRecordBuilder();
			state.ScenarioStartTime = startTime;
			state.Filter = filter;
			state.Converter = new ExportContext();
			IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> records = TableRecordReaders.ReadRecords<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(
				reader,
				null,
				new TableRecordReaders.PathFactory<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(state.Create),
				new TableRecordReaders.ExpressionValueSetter<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(CallSiteCache.Instance.AddPeriodicStateExpressionValue),
				new TableRecordReaders.RecordFilter<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(state.Matches),
				writer);
			foreach(BrideLin.DTO.PeriodicStateStatisticRecordDTO record in records)
			{
				yield return record;
			}
		}

		/// <summary>
		/// Tally counterpart of the state overload above, with the same ownership and null-writer
		/// handling.
		/// </summary>
		public static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> ReadConstraintRecords(Stream readStream, DateTime startTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> filter, Stream writeStream)
		{
			BinaryWriter dataWriter = null;
			if(writeStream != null) dataWriter = new BinaryWriter(writeStream);
			using(dataWriter)
			using(BinaryReader reader = new BinaryReader(readStream))
			using(IEnumerator<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> enumerator = ReadConstraintRecordsBinary(reader, startTime, filter, dataWriter).GetEnumerator())
			{
				while(enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}

		/// <summary>
		/// Same flow, with a PeriodicTallyStatisticRecordBuilder and the tally value setter.
		/// </summary>
		public static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> filter, BinaryWriter writer)
		{
			PeriodicTallyStatisticRecordBuilder state = new PeriodicTallyStatisticRecordBuilder();
			state.ScenarioStartTime = startTime;
			state.Filter = filter;
			state.Converter = new ExportContext();
			IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> records = TableRecordReaders.ReadRecords<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(
				reader,
				null,
				new TableRecordReaders.RouteFactory<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(state.Create),
				new TableRecordReaders.ExpressionValueSetter<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(CallSiteCache.Instance.AddPeriodicTallyExpressionValue),
				new TableRecordReaders.RecordFilter<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(state.Matches),
				writer);
			foreach(BrideLin.DTO.PeriodicTallyStatisticRecordDTO record in records)
			{
				yield return record;
			}
		}

		/// <summary>
		/// Resource capacity counterpart; the streams are closed when the enumeration ends or is
		/// disposed.
		/// </summary>
		public static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> ReadConstraintRecords(Stream inputStream, DateTime startDate, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> filter, Stream outputStream)
		{
			BinaryWriter dataWriter = null;
			if(outputStream != null) dataWriter = new BinaryWriter(outputStream);
			using(dataWriter)
			using(BinaryReader reader = new BinaryReader(inputStream))
			using(IEnumerator<BrideLin.DTO.ResourceCapacityRecordDTO> enumerator = ReadConstraintRecordsBinary(reader, startDate, filter, dataWriter).GetEnumerator())
			{
				while(enumerator.MoveNext())
				{
					yield return enumerator.Current;
				}
			}
		}
	}
}
