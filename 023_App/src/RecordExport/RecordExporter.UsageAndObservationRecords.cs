/*
 * Reads binary record tables from a stream and yields them lazily as resource-usage,
 * state-observation or tally-observation DTOs, optionally passing a writer to the reader. Each
 * Stream-taking method wraps its streams in a BinaryReader and an optional BinaryWriter, then
 * delegates to a Binary method. That method configures a type-specific builder with the export
 * date, the caller's filter and a fresh ExportContext, and hands the builder's Create and Matches
 * to a TableRecordReaders routine. Nothing is read until enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Services;
using Helpers;
using BrideLin.DTO;

namespace RecordExport
{
	internal static partial class RecordExporter
	{
		/// <summary>
		/// Because this is an iterator, neither wrapper exists until the first MoveNext. Both are
		/// disposed when enumeration ends or the enumerator is disposed, and the default
		/// constructors used here close inputStream and outputStream with them. A null outputStream
		/// gives a null writer, which the using block accepts.
		/// </summary>
		internal static IEnumerable<ResourceUsageRecordDTO> ReadResourceUsageRecords(Stream inputStream, DateTime exportDate, Dictionary<string, string> fieldMap, Func<ResourceUsageRecordDTO, bool> filter, Stream outputStream)
		{
			using (BinaryWriter writer = outputStream == null ? null : new BinaryWriter(outputStream))
			{
				using (BinaryReader reader = new BinaryReader(inputStream))
				{
					foreach (ResourceUsageRecordDTO record in ReadResourceUsageRecordsBinary(reader, exportDate, fieldMap, filter, writer))
					{
						yield return record;
					}
				}
			}
		}

		internal static IEnumerable<ResourceUsageRecordDTO> ReadResourceUsageRecordsBinary(BinaryReader reader, DateTime exportDate, Dictionary<string, string> fieldMap, Func<ResourceUsageRecordDTO, bool> filter, BinaryWriter writer)
		{
			// A new builder per enumeration, so filter and lookup settings are never shared
			// between calls.
			ResourceUsageRecordBuilder builder = new ResourceUsageRecordBuilder();
			// Only this record type receives the caller's field map, as the builder's fallback
			// lookup.
			builder.FallbackLookup = fieldMap;
			builder.ScenarioStartTime = exportDate;
			builder.Filter = filter;
			builder.Converter = new ExportContext();
			// The record-start and add-record hooks are null; rows are collected into a List of
			// TableRowPairDTO through the CallSiteCache callbacks before being attached to the
			// record.
			IEnumerable<ResourceUsageRecordDTO> records = TableRecordReaders.ReadTableRecords<ResourceUsageRecordDTO, List<TableRowPairDTO>>(
				reader,
				(TableRecordReaders.RecordStartAction<ResourceUsageRecordDTO>)null,
				new TableRecordReaders.TableRecordFactory<ResourceUsageRecordDTO>(builder.Create),
				(TableRecordReaders.AddTableRecordAction<ResourceUsageRecordDTO>)null,
				new TableRecordReaders.FieldMapper<ResourceUsageRecordDTO, List<TableRowPairDTO>>(CallSiteCache.Instance.CreateTableRowList),
				new TableRecordReaders.FieldSetter<ResourceUsageRecordDTO, List<TableRowPairDTO>>(CallSiteCache.Instance.AddTableRow),
				new TableRecordReaders.AfterAddAction<ResourceUsageRecordDTO, List<TableRowPairDTO>>(CallSiteCache.Instance.SetTableNameRowPairs),
				new TableRecordReaders.ExpressionValueSetter<ResourceUsageRecordDTO>(CallSiteCache.Instance.AddResourceUsageExpressionValue),
				new TableRecordReaders.RecordFilter<ResourceUsageRecordDTO>(builder.Matches),
				writer);
			// Re-yielding keeps the whole pipeline deferred, so the builder above is set up only
			// on the first MoveNext.
			foreach (ResourceUsageRecordDTO record in records)
			{
				yield return record;
			}
		}

		/// <summary>
		/// This overload and the tally one below differ only in the filter's element type, which
		/// selects between them.
		/// </summary>
		internal static IEnumerable<StateObservationRecordDTO> ReadConstraintRecords(Stream inputStream, DateTime exportDate, Func<StateObservationRecordDTO, bool> filter, Stream outputStream)
		{
			using (BinaryWriter writer = outputStream == null ? null : new BinaryWriter(outputStream))
			{
				using (BinaryReader reader = new BinaryReader(inputStream))
				{
					foreach (StateObservationRecordDTO record in ReadConstraintRecordsBinary(reader, exportDate, filter, writer))
					{
						yield return record;
					}
				}
			}
		}

		internal static IEnumerable<StateObservationRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime exportDate, Func<StateObservationRecordDTO, bool> filter, BinaryWriter writer)
		{
			StateObservationRecordBuilder builder = new StateObservationRecordBuilder();
			builder.ScenarioStartTime = exportDate;
			builder.Filter = filter;
			builder.Converter = new ExportContext();
			// Observation tables use ReadObservationRecords, with no date callback and a
			// ResourceFactory wrapping the builder.
			IEnumerable<StateObservationRecordDTO> records = TableRecordReaders.ReadObservationRecords<StateObservationRecordDTO>(
				reader,
				(Action<DateTime>)null,
				new TableRecordReaders.ResourceFactory<StateObservationRecordDTO>(builder.Create),
				new TableRecordReaders.ExpressionValueSetter<StateObservationRecordDTO>(CallSiteCache.Instance.AddStateObservationExpressionValue),
				new TableRecordReaders.RecordFilter<StateObservationRecordDTO>(builder.Matches),
				writer);
			foreach (StateObservationRecordDTO record in records)
			{
				yield return record;
			}
		}

		/// <summary>
		/// Same stream ownership and null-writer handling as the other Stream-taking readers.
		/// </summary>
		internal static IEnumerable<TallyObservationRecordDTO> ReadConstraintRecords(Stream inputStream, DateTime exportDate, Func<TallyObservationRecordDTO, bool> filter, Stream outputStream)
		{
			using (BinaryWriter writer = outputStream == null ? null : new BinaryWriter(outputStream))
			{
				using (BinaryReader reader = new BinaryReader(inputStream))
				{
					foreach (TallyObservationRecordDTO record in ReadConstraintRecordsBinary(reader, exportDate, filter, writer))
					{
						yield return record;
					}
				}
			}
		}

		internal static IEnumerable<TallyObservationRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime exportDate, Func<TallyObservationRecordDTO, bool> filter, BinaryWriter writer)
		{
			TallyObservationRecordBuilder builder = new TallyObservationRecordBuilder();
			builder.ScenarioStartTime = exportDate;
			builder.Filter = filter;
			builder.Converter = new ExportContext();
			// Identical to the state path except that the builder's Create is wrapped as a
			// UnitFactory instead of a ResourceFactory.
			IEnumerable<TallyObservationRecordDTO> records = TableRecordReaders.ReadObservationRecords<TallyObservationRecordDTO>(
				reader,
				(Action<DateTime>)null,
				new TableRecordReaders.UnitFactory<TallyObservationRecordDTO>(builder.Create),
				new TableRecordReaders.ExpressionValueSetter<TallyObservationRecordDTO>(CallSiteCache.Instance.AddTallyObservationExpressionValue),
				new TableRecordReaders.RecordFilter<TallyObservationRecordDTO>(builder.Matches),
				writer);
			foreach (TallyObservationRecordDTO record in records)
			{
				yield return record;
			}
		}
	}
}
