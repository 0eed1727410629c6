/*
 * Builds the category label for table plan targets: the schema's display name, or its name when
 * the display name is empty, split by camel case and suffixed with " - Plan".
 */
using BrideLin.DTO;

using App.OwnerGantt;
using RecordExport;

namespace App.Tables.Columns
{
    internal abstract class TablePlanBase : Querying.TargetDescriptor
    {
        protected TablePlanBase(TableTargetSchemaDTO schema, string targetName) : base(schema, targetName)
        {
        }

        public override string Category
        {
            get
            {
                var name = GetTargetSchema().Name;
                // Both a null and an empty display name fall back to the schema name.
                if (!string.IsNullOrEmpty(GetTargetSchema().DisplayName))
                {
                    name = GetTargetSchema().DisplayName;
                }
                return $"{StringExtensions.SplitCamelCase(name)} - Plan";
            }
        }
    }
}
