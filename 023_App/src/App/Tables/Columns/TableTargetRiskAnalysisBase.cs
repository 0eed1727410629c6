/*
 * Gives risk analysis target descriptors a shared category label, built from the target schema's
 * display name, or from its name when no display name is set, passed through SplitCamelCase and
 * followed by a Risk Analysis suffix.
 */
using System;
using App.OwnerGantt;
using RecordExport;
using BrideLin.DTO;

namespace App.Tables.Columns
{
    abstract class TableTargetRiskAnalysisBase : Querying.TargetDescriptor
    {
        protected TableTargetRiskAnalysisBase(TableTargetSchemaDTO tableTargetSchemaDTO, String baseUrl)
            : base(tableTargetSchemaDTO, baseUrl)
        {
        }

        public override String Category
        {
            get
            {
                String name = this.GetTargetSchema().Name;
                // A null or empty display name leaves the schema name in place.
                if (!String.IsNullOrEmpty(this.GetTargetSchema().DisplayName))
                {
                    name = this.GetTargetSchema().DisplayName;
                }

                return String.Format("{0} - Risk Analysis", StringExtensions.SplitCamelCase(name));
            }
        }
    }
}
