/*
 * Wraps a grid data exporter definition together with the schema that definition declares, and
 * resolves definitions by unique ID for a model context. Lookups go through a dictionary of
 * handles kept in the context, built from the exporter list registered there. Extra keys in that
 * dictionary let older IDs reach their replacement's handle. FindExporter is the entry point,
 * while GetExporterList and SetExporterList read and write the list the dictionary is built from.
 */
using System;
using System.Collections.Generic;
using GalteZa.Extensions;

namespace App.Support
{
    internal class GridExporterHandle
    {
        readonly global::AgentStatistics.ModelContext project;

        readonly IGridDataExporterDefinition definition;

        public IGridDataExporterDefinition Definition()
        {
            return definition;
        }

        readonly GridDataSchema schema;
        public GridDataSchema Schema()
        {
            return schema;
        }

        /// <summary>
        /// The schema object is created first and then filled by the definition; with a null
        /// definition it stays empty and CreateExporter returns null.
        /// </summary>
        public GridExporterHandle(IGridDataExporterDefinition definition, global::AgentStatistics.ModelContext project)
        {
            this.project = project;
            this.definition = definition;
            this.schema = new GridDataSchema();
            this.Definition()?.DefineSchema(this.Schema());
        }

        public string ExporterName()
        {
            return this.Definition().Name;
        }

        public IGridDataExporter CreateExporter(IGridDataExporterContext context)
        {
            return this.Definition()?.CreateInstance(context);
        }

        /// <summary>
        /// Kept in a static field so every GetHandles call passes GetOrAdd the same delegate
        /// instance.
        /// </summary>
        static readonly Func<global::AgentStatistics.ModelContext, Dictionary<System.Guid, GridExporterHandle>> handlesFactory = project => CreateHandles(project);

        private static System.ValueTuple<System.Guid, System.Guid>[] upgradedIds = new System.ValueTuple<System.Guid, System.Guid>[]
        {
            // The Draw On Business Graphics task was deprecated in version 15.0, renamed Draw Chart and an enhanced Draw Image was added to replace it
            new System.ValueTuple<System.Guid, System.Guid>(new System.Guid("139bb867-81f5-4ead-bf5b-1f952e1315b0"), new System.Guid("2E748C2E-BF68-4140-A40C-7D535AF20FFF")),
            // The Label Dashboard Control was deprecated in favor of a new Label Dashboard Control with many more chart labeling options, so old projects are mapped to the new one
            new System.ValueTuple<System.Guid, System.Guid>(new System.Guid("c097b3de-6007-4c11-8f56-4eb089e71e9e"), new System.Guid("9714E6A3-57C1-4411-955D-D0C6F36F54AC")),
        };

        private static Dictionary<System.Guid, GridExporterHandle> GetHandles(global::AgentStatistics.ModelContext project)
        {
            return project.GetOrAdd<Dictionary<System.Guid, GridExporterHandle>>(global::AgentStatistics.ModelContext.ModelKeys.GridExporterHandles, handlesFactory);
        }

        private static Dictionary<System.Guid, GridExporterHandle> CreateHandles(global::AgentStatistics.ModelContext project)
        {
            Dictionary<System.Guid, GridExporterHandle> returnValue = new Dictionary<System.Guid, GridExporterHandle>();
            IGridExporterCollection categoryView = GridExporterHandle.GetExporterList(project);
            if (categoryView != null)
            {
                // Entries are keyed by UniqueID, so a later definition with the same ID replaces
                // an earlier one; a missing list yields an empty dictionary.
                for (int i = 0; i < categoryView.Count; i++)
                {
                    var candidate = categoryView[i];
                    returnValue[candidate.UniqueID] = new GridExporterHandle(candidate, project);
                }
            }
            foreach (var upgraded in upgradedIds)
            {
                var convertedToNew = upgraded.Item1;
                var convertedToOld = upgraded.Item2;
                // For each pair, if a handle is registered under the second ID, the first ID is
                // made to resolve to that same handle object. With pair (X, Y) and Y present,
                // looking up X returns Y's handle, and any existing entry for X is overwritten.
                if (returnValue.TryGetValue(convertedToOld, out var existingRecord))
                {
                    returnValue[convertedToNew] = existingRecord;
                }
            }
            return returnValue;
        }

        public static IGridExporterCollection GetExporterList(global::AgentStatistics.ModelContext project)
        {
            return project.Get<IGridExporterCollection>(global::AgentStatistics.ModelContext.ModelKeys.GridDataExporters);
        }

        public static void SetExporterList(global::AgentStatistics.ModelContext project, IGridExporterCollection value)
        {
            project.Set(global::AgentStatistics.ModelContext.ModelKeys.GridDataExporters, value);
        }

        public static GridExporterHandle FindExporter(System.Guid uniqueID, global::AgentStatistics.ModelContext project)
        {
            // Unknown IDs return null rather than throwing.
            if (GetHandles(project).TryGetValue(uniqueID, out GridExporterHandle returnValue))
            {
                return returnValue;
            }

            return null;
        }
    }
}
