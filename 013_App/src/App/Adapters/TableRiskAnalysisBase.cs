/*
 * Builds the category label for a table's risk-analysis target, preferring the schema's display
 * name over its plain name.
 */
using Querying;
using BrideLin.DTO;
using System.Drawing.Design;
using App.ResourceLocations;

namespace App.Adapters
{
    abstract class TableRiskAnalysisBase : TargetDescriptor
    {
        protected TableRiskAnalysisBase(TableTargetSchemaDTO schema, string name) : base(schema, name) { }

        public override string Category
        {
            get
            {
                string tableName = GetTargetSchema().Name;
                // A null or empty DisplayName keeps the schema Name; any other DisplayName
                // replaces it in the label.
                if (!string.IsNullOrEmpty(GetTargetSchema().DisplayName))
                {
                    tableName = GetTargetSchema().DisplayName;
                }
                // The chosen name is split into words before " - Risk Analysis" is appended.
                return string.Format("{0} - Risk Analysis", CsvEscaping.A(tableName));
            }
        }
    }
}
