/*
 * Keeps a per-store catalog of grid data importer definitions, keyed by GUID and built on first
 * lookup from the definition list held in the same store. Each entry holds its definition, the
 * schema that definition fills in, and whether its type carries the local-records attribute. After
 * the catalog is built, legacy GUIDs are added as aliases for current entries, so FindImporter
 * resolves either id to the same entry.
 */
using App.Batching;
using Licensing;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Reflection;
using CacheStore = AgentStatistics.ModelContext;
using GridDataSchema = App.Support.GridDataSchema;

namespace GridDataImport
{
	internal class ImporterEntry
	{
		/// <summary>
		/// Factory handed to GetOrAdd, run when the store has no importer map under its key.
		/// </summary>
		private static readonly Func<CacheStore, Dictionary<Guid, ImporterEntry>> s_createImporters = store => BuildImporterMap(store);

		/// <summary>
		/// Each pair is (legacy id, current id); an alias is added only when the current id is in
		/// the map.
		/// </summary>
		private static (Guid, Guid)[] s_legacyImporterIds = new (Guid, Guid)[]
		{
			(new Guid("8a6cd9fa-ee65-4652-b53d-ce6fd1b6ec83"), new Guid("3A0504CE-FFA9-433B-BF88-9E846093BCFB")),
			(new Guid("9f378ea0-0162-4ebb-9ad1-17dca532ae3e"), new Guid("901AC700-AC54-48DC-A22E-D689396739D9"))
		};

		private readonly CacheStore m_store;
		private readonly GridDataSchema m_schema;
		private readonly bool m_requiresLocalRecords;

		public ImporterEntry(IGridDataImporterDefinition importerDef, CacheStore addInSettings)
		{
			m_store = addInSettings;
			ImporterDefinition = importerDef;
			m_requiresLocalRecords = ImporterEntry.HasLocalRecordsRequirement(ImporterDefinition);

			// The schema starts empty and the definition fills it in; with a null definition it
			// stays empty and GetName returns an empty string.
			m_schema = new ();
			ImporterDefinition?.DefineSchema(GetSchema());
		}

		internal static bool HasLocalRecordsRequirement(IGridDataImporterDefinition importer)
			=> importer?.GetType().GetCustomAttribute<RequiresGetLocalTableRecordsAttribute>() != null;

		public static bool CanImport(IGridDataImporterDefinition importer, CacheStore addInSettings)
			=> !HasLocalRecordsRequirement(importer) || ProjectOptions.Get(addInSettings).ForAdvancedUsers;

		public IGridDataImporterDefinition ImporterDefinition { get; }

		public GridDataSchema GetSchema() => m_schema;

		public bool GetRequiresLocalRecords() => m_requiresLocalRecords;

		public string GetName() => ImporterDefinition?.Name ?? string.Empty;

		public IGridDataImporter CreateImporter(IGridDataImporterContext context) => ImporterDefinition?.CreateInstance(context);

		/// <summary>
		/// SetDefinitionList does not touch this cached map itself.
		/// </summary>
		private static Dictionary<Guid, ImporterEntry> GetImporterMap(CacheStore store)
			=> store.GetOrAdd<Dictionary<Guid, ImporterEntry>>(CacheStore.RegistryKey.ImporterEntries, s_createImporters);

		private static Dictionary<Guid, ImporterEntry> BuildImporterMap(CacheStore store)
		{
			var importers = new Dictionary<Guid, ImporterEntry>();
			var definitions = GetDefinitionList(store);
			if (definitions != null)
			{
				for (int i = 0; i < definitions.Count; i++)
				{
					var definition = definitions[i];
					// A repeated UniqueID overwrites the earlier entry, so the later definition
					// wins.
					importers[definition.UniqueID] = new ImporterEntry(definition, store);
				}
			}

			// Runs even when the definition list is null, though it then finds nothing to alias.
			foreach (var (legacyId, currentId) in s_legacyImporterIds)
			{
				if (importers.TryGetValue(currentId, out var entry))
				{
					importers[legacyId] = entry;
				}
			}

			return importers;
		}

		public static IGridImporters GetDefinitionList(CacheStore store)
			=> store.Get<IGridImporters>(CacheStore.RegistryKey.ImporterDefinitions);

		public static void SetDefinitionList(CacheStore store, IGridImporters definitions)
			=> store.Set(CacheStore.RegistryKey.ImporterDefinitions, (object)definitions);

		/// <summary>
		/// Returns null for an unknown id instead of throwing.
		/// </summary>
		public static ImporterEntry FindImporter(Guid id, CacheStore store)
		{
			if (GetImporterMap(store).TryGetValue(id, out var entry))
			{
				return entry;
			}

			return null;
		}
	}
}
