/*
 * Wraps grid data importer definitions and keeps a per-model-context lookup from unique id to
 * wrapper. Each wrapper builds its schema once by letting the definition fill a fresh
 * GridDataSchema, and records whether the definition's type carries
 * RequiresGetLocalTableRecordsAttribute. The lookup is built on demand from the importer
 * collection stored in the model context, then extended with alias ids that share the wrapper of
 * their target id. GetImporter returns null for an id with no entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using GalteZa.Extensions;

using AgentStatistics;
using Engine;

namespace App.Support
{
    internal class ImporterWrapper
    {
        private readonly ModelContext modelContext;
        private readonly IGridDataImporterDefinition importerDefinition;
        public IGridDataImporterDefinition ImporterDefinition => this.importerDefinition;
        public IGridDataImporterDefinition Hta => this.importerDefinition;

        private readonly GridDataSchema schema;
        public GridDataSchema GetSchema() => schema;

        private readonly bool requiresLocalTableRecords;
        public bool GetRequiresLocalTableRecords() => requiresLocalTableRecords;

        public ImporterWrapper(IGridDataImporterDefinition importerDef, ModelContext context)
        {
            this.modelContext = context;
            this.importerDefinition = importerDef;

            // Checked once per wrapper; a null definition gives false.
            this.requiresLocalTableRecords = HasLocalTableAttribute(this.ImporterDefinition);

            this.schema = new GridDataSchema();
            // A null definition leaves the schema empty.
            this.ImporterDefinition?.DefineSchema(this.GetSchema());
        }

        internal static bool HasLocalTableAttribute(IGridDataImporterDefinition importerDef)
        {
            return (importerDef != null ? importerDef.GetType().GetCustomAttribute(typeof(RequiresGetLocalTableRecordsAttribute)) : null) != null;
        }

        /// <summary>
        /// Definitions without the attribute are always available; those with it depend on the
        /// context's export settings.
        /// </summary>
        public static bool IsAvailable(IGridDataImporterDefinition importerDef, ModelContext context)
        {
            return !HasLocalTableAttribute(importerDef) || ExportSettings.A(context).BN();
        }

        public String GetName() => this.ImporterDefinition?.Name ?? string.Empty;
        public IGridDataImporter CreateImporter(IGridDataImporterContext importerContext)
        {
            return this.ImporterDefinition?.CreateInstance(importerContext);
        }




        #region Helper Methods

        /// <summary>
        /// Stored as a static delegate so the same factory instance is passed to the context on
        /// every lookup.
        /// </summary>
        private static readonly Func<ModelContext, Dictionary<Guid, ImporterWrapper>> importerMapFactory = context => ImporterWrapper.BuildImporterMap(context);
        private static Dictionary<Guid, ImporterWrapper> GetImporterMap(ModelContext context)
        {
            return context.A(ModelContext.ModelKeys.dQS, importerMapFactory);
        }

        /// <summary>
        /// Each pair maps an extra id onto an existing definition id, so lookups by either id give
        /// the same wrapper.
        /// </summary>
        private static (Guid aliasId, Guid originalDefinitionID)[] importerAliases = new (Guid, Guid)[]
        {
            (new Guid("8a6cd9fa-ee65-4652-b53d-ce6fd1b6ec83"), new Guid("3A0504CE-FFA9-433B-BF88-9E846093BCFB")),

            (new Guid("9f378ea0-0162-4ebb-9ad1-17dca532ae3e"), new Guid("901AC700-AC54-48DC-A22E-D689396739D9")),
        };

        private static Dictionary<Guid, ImporterWrapper> BuildImporterMap(ModelContext context)
        {
            var dictionary = new Dictionary<Guid, ImporterWrapper>();

            var importerDefs = GetImporterDefinitions(context);
            if (importerDefs != null)
            {
                for (int count = 0; count < importerDefs.Count; count++)
                {
                    IGridDataImporterDefinition importerDef = importerDefs[count];
                    // If two definitions share a UniqueID, the later one replaces the earlier.
                    dictionary[importerDef.UniqueID] = new ImporterWrapper(importerDef, context);
                }
            }

            // An alias is added only when its target was registered, and it overwrites any
            // definition that already has the alias id.
            foreach ((Guid aliasId, Guid originalDefinitionID) in importerAliases)
            {
                if (dictionary.TryGetValue(originalDefinitionID, out var original))
                {
                    dictionary[aliasId] = original;
                }
            }

            return dictionary;
        }

        public static IGridImporterCollection GetImporterDefinitions(ModelContext context)
        {
            return context.A<IGridImporterCollection>(ModelContext.ModelKeys.dQr);
        }

        public static void SetImporterDefinitions(ModelContext context, IGridImporterCollection importers)
        {
            context.A(ModelContext.ModelKeys.dQr, importers);
        }

        public static ImporterWrapper GetImporter(Guid id, ModelContext context)
        {
            if (GetImporterMap(context).TryGetValue(id, out var value))
            {
                return value;
            }

            return null;
        }

        #endregion
    }
}
