using BrideLin.DTO;

using App.OwnerGantt;
using RecordExport;

namespace App.Tables.Columns
{
    internal abstract class TablePlanBase : TableTargetBase
    {
        protected TablePlanBase(TableTargetSchemaDTO schema, string targetName) : base(schema, targetName)
        {
        }

        public override string Category
        {
            get
            {
                var name = A().Name;
                // DisplayName wins only when non-empty; a null or empty DisplayName falls back to
                // Name, so the label never shows a blank entity name.
                if (!string.IsNullOrEmpty(A().DisplayName))
                {
                    name = A().DisplayName;
                }
                // Words are split before the " - Plan" suffix is appended.
                return $"{StringExtensions.SplitCamelCase(name)} - Plan";
            }
        }
    }
}
