/*
 * Turns a session stream, or a BinaryReader over one, into sequences of typed record DTOs, with
 * one family of methods per record type. In each family, a lazy iterator over a Stream or a
 * BinaryReader hands the decoding to the GetRecordsFromStream extension, passing the initial
 * session time and an optional filter. A list overload then drains the Stream iterator into a list
 * the caller supplies or a new one. Some iterators stamp each record before yielding it: either a
 * running index starting at 1, or, for resource usage records, the table/row pairs gathered so far
 * for the record's owner. Since the iterators are deferred, nothing is read until enumeration, and
 * each enumeration starts its counters and owner map afresh. The file also holds two private
 * helpers: one grows an array by one element, and one builds a log expression value from a format
 * tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrideLin.DTO;
using System.Collections.Concurrent;

namespace Querying;

internal static partial class RecordStreams {
	/// <summary>
	/// Returns an array with ab added at the end. A null input yields a new one-element array, so
	/// callers can start from null and keep appending.
	/// </summary>
	private static T[] AppendItem<T>(this T[] aa, T ab) {
		if (aa == null)
			return [ab];
		// Array.Resize allocates a new array and copies the old elements into it, so the caller
		// must keep the returned reference. For example, [a, b] with c appended becomes a new
		// array [a, b, c] of length 3. Each append copies the whole array.
		Array.Resize(ref aa, aa.Length + 1);
		aa[aa.Length - 1] = ab;
		return aa;
	}
	/// <summary>
	/// Builds a LogExpressionValueDTO that carries the name and exactly one typed value chosen by
	/// dataFormat. Real reads realValue, String reads stringValue, and the other formats decode
	/// longValue. A format not listed leaves only Name set.
	/// </summary>
	private static BrideLin.DTO.LogExpressionValueDTO CreateLogValue(string name, GalteZa.ExpressionDataFormat dataFormat, double realValue, long longValue, string stringValue) {
		var res = new BrideLin.DTO.LogExpressionValueDTO { Name = name };
		switch(dataFormat) {
		case GalteZa.ExpressionDataFormat.Real: res.RealValue = realValue; break;
		// Convert.ToInt32 throws OverflowException when longValue is outside the int range. For
		// example, 3000000000 throws instead of wrapping.
		case GalteZa.ExpressionDataFormat.Integer: res.IntValue = Convert.ToInt32(longValue); break;
		case GalteZa.ExpressionDataFormat.String: res.StringValue = stringValue; break;
		// Convert.ToBoolean on a long gives false for 0 and true for any other value, so 1 and -5
		// both become true.
		case GalteZa.ExpressionDataFormat.Boolean: res.BoolValue = Convert.ToBoolean(longValue); break;
		case GalteZa.ExpressionDataFormat.TimeSpan: res.TimeSpanValue = TimeSpan.FromTicks(longValue); break;
		// The long is narrowed to int before Color.FromArgb reads it as a packed 32-bit ARGB
		// value. Values outside the int range throw OverflowException here as well.
		case GalteZa.ExpressionDataFormat.Color: res.ColorValue = System.Drawing.Color.FromArgb(Convert.ToInt32(longValue)); break;
		// DateTime.FromBinary reads the long as the serialized form that DateTime.ToBinary
		// produces, so it restores both the ticks and the DateTimeKind.
		case GalteZa.ExpressionDataFormat.DateTime: res.DateTimeValue = DateTime.FromBinary(longValue); break;
		}
		return res;
	}
	/// <summary>
	/// Lazily yields resource usage records. When columnToTableMapping is given, each record is
	/// also tagged with every table/row pair seen so far for its OwnerName within this enumeration.
	/// When the mapping is null, records pass through untouched.
	/// </summary>
	public static IEnumerable<ResourceUsageRecordDTO> ReadResourceUsageRecords(Stream ses, DateTime initialSessionTime, Dictionary<string, string> columnToTableMapping, Func<ResourceUsageRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		// The owner map exists only for the lifetime of one enumeration, so enumerating the result
		// twice builds the pairs again from empty.
		var dedup = new ConcurrentDictionary<string, List<TableRowPairDTO>>();
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter)) {
			if(columnToTableMapping != null) {
				// The key is OwnerName. A null owner name makes ConcurrentDictionary.GetOrAdd
				// throw ArgumentNullException.
				var tables = dedup.GetOrAdd(record.OwnerName, x => new List<TableRowPairDTO>());
				// The mapping indexer throws KeyNotFoundException when a record's DataAttribute
				// has no entry. Pairs are appended without any check for repeats, so the same
				// table and row can appear more than once in an owner's list.
				tables.Add(new TableRowPairDTO{ TableName = columnToTableMapping[record.DataAttribute], Row = record.ResourceCapacityRecordIndex });
				// ToArray takes a snapshot, so earlier records keep shorter arrays. For example,
				// owner A's first record gets [t1/r1], and its second gets [t1/r1, t2/r2].
				record.TableNameRowPair = tables.ToArray();
			}
			yield return record;
		}
	}
	/// <summary>
	/// Eagerly appends every resource usage record to records, or to a new list when records is
	/// null, and returns that same list. A null stream returns the list unchanged without reading
	/// anything.
	/// </summary>
	public static List<ResourceUsageRecordDTO> LoadResourceUsageRecords(Stream ses, DateTime initialSessionTime, Dictionary<string,string> columnToTableMapping, List<ResourceUsageRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		// No filter is passed, so every record the decoder yields is added.
		foreach (var record in ReadResourceUsageRecords(ses, initialSessionTime, columnToTableMapping, (Func<ResourceUsageRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<ResourceStateRecordDTO> GetResourceStateRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<ResourceStateRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		// The counter is local to each enumeration and is pre-incremented, so the first yielded
		// record gets 1.
		int index = 0;
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter)) {
			// The count covers only records coming out of GetRecordsFromStream, so when a filter
			// is passed to it, the numbers are consecutive over the filtered records.
			record.RecordLoadIndex = ++index;
			// Every record from this Stream overload gets the same fixed SourceColumnIndex. The
			// BinaryReader overload below does not set this field.
			record.SourceColumnIndex = 69;
			yield return record;
		}
	}
	/// <summary>
	/// The BinaryReader variant forwards bw to the decoder. Unlike the Stream overload, it numbers
	/// records through RowIndex instead of RecordLoadIndex.
	/// </summary>
	public static IEnumerable<ResourceStateRecordDTO> GetResourceStateRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<ResourceStateRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		int index = 0;
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw)) {
			record.RowIndex = ++index;
			yield return record;
		}
	}
	/// <summary>
	/// Works like the other list loaders: a null list is replaced by a new one, a null stream
	/// returns early, and records are appended in stream order.
	/// </summary>
	public static List<ResourceStateRecordDTO> GetResourceStateRecordsFromStream(Stream ses, DateTime initialSessionTime, List<ResourceStateRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		// The explicit null casts make the call bind to the Stream iterator overload above, so
		// RecordLoadIndex and SourceColumnIndex are set on every loaded record.
		foreach (var record in GetResourceStateRecordsFromStream(ses, initialSessionTime, (Func<ResourceStateRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	/// <summary>
	/// A plain pass-through with no per-record stamping. The capacity, transporter, constraint,
	/// material, inventory, task, task state, resource info and periodic statistic families below
	/// follow the same pattern.
	/// </summary>
	public static IEnumerable<ResourceCapacityRecordDTO> GetResourceCapacityRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<ResourceCapacityRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	/// <summary>
	/// bw is handed straight to the decoder along with the reader, and no other work is done per
	/// record.
	/// </summary>
	public static IEnumerable<ResourceCapacityRecordDTO> GetResourceCapacityRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<ResourceCapacityRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	/// <summary>
	/// The list is filled through the Stream iterator, so the order matches the stream and no
	/// filter applies.
	/// </summary>
	public static List<ResourceCapacityRecordDTO> GetResourceCapacityRecordsFromStream(Stream ses, DateTime initialSessionTime, List<ResourceCapacityRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetResourceCapacityRecordsFromStream(ses, initialSessionTime, (Func<ResourceCapacityRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<TransporterUsageRecordDTO> GetTransporterUsageRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<TransporterUsageRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<TransporterUsageRecordDTO> GetTransporterUsageRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<TransporterUsageRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<TransporterUsageRecordDTO> GetTransporterUsageRecordsFromStream(Stream ses, DateTime initialSessionTime, List<TransporterUsageRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetTransporterUsageRecordsFromStream(ses, initialSessionTime, (Func<TransporterUsageRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<ConstraintRecordDTO> ReadConstraintRecords(Stream ses, DateTime initialSessionTime, Func<ConstraintRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<ConstraintRecordDTO> ReadConstraintRecords(BinaryReader br, DateTime initialSessionTime, Func<ConstraintRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<ConstraintRecordDTO> LoadConstraintRecords(Stream ses, DateTime initialSessionTime, List<ConstraintRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in ReadConstraintRecords(ses, initialSessionTime, (Func<ConstraintRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	/// <summary>
	/// Numbers state observation records in EnumerationIndex from 1 upward. The count restarts on
	/// each enumeration and counts only records the decoder yields.
	/// </summary>
	public static IEnumerable<StateObservationRecordDTO> GetStateObservationRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<StateObservationRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		int enumIndex = 0;
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter)) {
			record.EnumerationIndex = ++enumIndex;
			yield return record;
		}
	}
	/// <summary>
	/// Same numbering as the Stream overload, with bw forwarded to the decoder.
	/// </summary>
	public static IEnumerable<StateObservationRecordDTO> GetStateObservationRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<StateObservationRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		int enumIndex = 0;
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw)) {
			record.EnumerationIndex = ++enumIndex;
			yield return record;
		}
	}
	public static List<StateObservationRecordDTO> GetStateObservationRecordsFromStream(Stream ses, DateTime initialSessionTime, List<StateObservationRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetStateObservationRecordsFromStream(ses, initialSessionTime, (Func<StateObservationRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	/// <summary>
	/// Tally observations are numbered in the same way as state observations, through
	/// EnumerationIndex starting at 1.
	/// </summary>
	public static IEnumerable<TallyObservationRecordDTO> GetTallyObservationRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<TallyObservationRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		int enumIndex = 0;
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter)) {
			record.EnumerationIndex = ++enumIndex;
			yield return record;
		}
	}
	public static IEnumerable<TallyObservationRecordDTO> GetTallyObservationRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<TallyObservationRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		int enumIndex = 0;
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw)) {
			record.EnumerationIndex = ++enumIndex;
			yield return record;
		}
	}
	public static List<TallyObservationRecordDTO> GetTallyObservationRecordsFromStream(Stream ses, DateTime initialSessionTime, List<TallyObservationRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetTallyObservationRecordsFromStream(ses, initialSessionTime, (Func<TallyObservationRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<MaterialUsageRecordDTO> GetMaterialUsageRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<MaterialUsageRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<MaterialUsageRecordDTO> GetMaterialUsageRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<MaterialUsageRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<MaterialUsageRecordDTO> GetMaterialUsageRecordsFromStream(Stream ses, DateTime initialSessionTime, List<MaterialUsageRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetMaterialUsageRecordsFromStream(ses, initialSessionTime, (Func<MaterialUsageRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<InventoryReviewRecordDTO> GetInventoryReviewRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<InventoryReviewRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<InventoryReviewRecordDTO> GetInventoryReviewRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<InventoryReviewRecordDTO, bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<InventoryReviewRecordDTO> GetInventoryReviewRecordsFromStream(Stream ses, DateTime initialSessionTime, List<InventoryReviewRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetInventoryReviewRecordsFromStream(ses, initialSessionTime, (Func<InventoryReviewRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<TaskRecordDTO> GetTaskRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<TaskRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<TaskRecordDTO> GetTaskRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<TaskRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<TaskRecordDTO> GetTaskRecordsFromStream(Stream ses, DateTime initialSessionTime, List<TaskRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetTaskRecordsFromStream(ses, initialSessionTime, (Func<TaskRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<TaskStateRecordDTO> GetTaskStateRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<TaskStateRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<TaskStateRecordDTO> GetTaskStateRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<TaskStateRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<TaskStateRecordDTO> GetTaskStateRecordsFromStream(Stream ses, DateTime initialSessionTime, List<TaskStateRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetTaskStateRecordsFromStream(ses, initialSessionTime, (Func<TaskStateRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<ResourceInfoRecordDTO> GetResourceInfoRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<ResourceInfoRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<ResourceInfoRecordDTO> GetResourceInfoRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<ResourceInfoRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<ResourceInfoRecordDTO> GetResourceInfoRecordsFromStream(Stream ses, DateTime initialSessionTime, List<ResourceInfoRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses is null)
			return records;
		foreach (var record in GetResourceInfoRecordsFromStream(ses, initialSessionTime, (Func<ResourceInfoRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	/// <summary>
	/// This list overload appears before its iterator, but the four-argument call below can only
	/// bind to the Stream iterator, because this overload takes three parameters.
	/// </summary>
	public static List<PeriodicOutputStatisticRecordDTO> GetPeriodicOutputStatisticRecordsFromStream(Stream ses, DateTime initialSessionTime, List<PeriodicOutputStatisticRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetPeriodicOutputStatisticRecordsFromStream(ses, initialSessionTime, (Func<PeriodicOutputStatisticRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<PeriodicOutputStatisticRecordDTO> GetPeriodicOutputStatisticRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<PeriodicOutputStatisticRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<PeriodicOutputStatisticRecordDTO> GetPeriodicOutputStatisticRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<PeriodicOutputStatisticRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	public static List<PeriodicStateStatisticRecordDTO> GetPeriodicStateStatisticRecordsFromStream(Stream ses, DateTime initialSessionTime, List<PeriodicStateStatisticRecordDTO> records = null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetPeriodicStateStatisticRecordsFromStream(ses, initialSessionTime, (Func<PeriodicStateStatisticRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<PeriodicStateStatisticRecordDTO> GetPeriodicStateStatisticRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<PeriodicStateStatisticRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	public static IEnumerable<PeriodicStateStatisticRecordDTO> GetPeriodicStateStatisticRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<PeriodicStateStatisticRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
	/// <summary>
	/// Same eager pattern: a null list becomes a new list, a null stream returns it empty or
	/// unchanged, and the same instance is returned.
	/// </summary>
	public static List<PeriodicTallyStatisticRecordDTO> GetPeriodicTallyStatisticRecordsFromStream(Stream ses, DateTime initialSessionTime, List<PeriodicTallyStatisticRecordDTO> records=null) {
		records = records ?? [ ];
		if(ses == null)
			return records;
		foreach(var record in GetPeriodicTallyStatisticRecordsFromStream(ses, initialSessionTime, (Func<PeriodicTallyStatisticRecordDTO,bool>)null, (Stream)null))
			records.Add(record);
		return records;
	}
	public static IEnumerable<PeriodicTallyStatisticRecordDTO> GetPeriodicTallyStatisticRecordsFromStream(Stream ses, DateTime initialSessionTime, Func<PeriodicTallyStatisticRecordDTO,bool> filter = null, Stream rawSaveStream = null) {
		foreach(var record in ses.GetRecordsFromStream(initialSessionTime, filter))
			yield return record;
	}
	/// <summary>
	/// The last BinaryReader pass-through. It yields decoded records unchanged, forwarding the
	/// filter and bw.
	/// </summary>
	public static IEnumerable<PeriodicTallyStatisticRecordDTO> GetPeriodicTallyStatisticRecordsFromStream(BinaryReader br, DateTime initialSessionTime, Func<PeriodicTallyStatisticRecordDTO,bool> filter = null, BinaryWriter bw = null) {
		foreach(var record in br.GetRecordsFromStream(initialSessionTime, filter, bw))
			yield return record;
	}
}
