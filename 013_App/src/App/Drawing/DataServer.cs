/*
 * Three property descriptors expose one published target's data from a table row as grid columns:
 * its plan value, its risk expected value and its within-bounds probability. Each is built from a
 * target schema, and each GetValue casts the supplied component to a table row, takes the first
 * target entry whose name equals the schema name and returns one field of it. It returns null when
 * the row, its target list or a matching entry is absent. The schema's data type drives the
 * returned value type, the declared PropertyType and the display format, and its unit type drives
 * the column header.
 */
using GalteZa;
using BrideLin;
using BrideLin.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using App.Adapters;
using Csv;

namespace App.Drawing
{
    /// <summary>
    /// Plan value column; the declared type comes from GetValueType in the base, while GetValue
    /// converts raw doubles to match integer and boolean targets.
    /// </summary>
    class TableTargetValueProperty : TableTargetPlan
    {
        /// <summary>
        /// Client-side property definition for a target value in the client.
        /// </summary>
        public TableTargetValueProperty(TableTargetSchemaDTO publishedTargetDef) : base(publishedTargetDef, publishedTargetDef.Name + ColumnNameParser.ValueHint)
        {
        }

        public override string DisplayName
        {
            get
            {
                // The unit description is appended in parentheses only when a unit is set;
                // otherwise the header is the bare label.
                if(GetTargetSchema().UnitType != GalteZa.DorvetecUnitType.Unspecified)
                    return $"Value ({Csv.UnitConverter.ToDescription(global::TransformScopes.UnitConverter.ToSchemaUnitType(GetTargetSchema().UnitType), 0)})";
                return "Value";
            }
        }

        public override object GetValue(object component)
        {
            // The component is the table row data DTO - the type is Object to avoid support reference from client. 
            var row = (TableRowDataDTO)component;
            var value = row?.TargetValues?.FirstOrDefault(this.MatchingName)?.PlanValue;
            if (value != null)
            {
                // Plan values of integer and boolean targets may arrive as doubles, so they are
                // converted here: Integer truncates toward zero (3.7 gives 3, -2.5 gives -2) and
                // Boolean is true only for positive values (0.5 gives true, 0.0 and -1.0 give
                // false). Other data types and non-double values pass through unchanged.
                switch (GetTargetSchema().DataType)
                {
                    case TableTargetDataType.Integer:
                        if (value is double d)
                            return (int)d;
                        break;
                    case TableTargetDataType.Boolean:
                        if (value is double db)
                            return db > 0.0;
                        break;
                }
            }
            return value;
        }

        public override Type PropertyType
        {
            get { return GetValueType(); }
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                var attributes = new List<Attribute>(base.AttributeArray);
                // Only Real targets get a number format; a non-empty schema DisplayFormat wins,
                // else {0:N4} shows four decimals with group separators, so 1234.5 displays as
                // 1,234.5000.
                if (this.GetTargetSchema().DataType == TableTargetDataType.Real)
                    attributes.Add(new DisplayFormatAttribute{DataFormatString = (String.IsNullOrEmpty(this.GetTargetSchema().DisplayFormat) ? "{0:N4}" : this.GetTargetSchema().DisplayFormat )});
                return attributes.ToArray();
            }
        }

        /// <summary>
        /// Matching is by exact, case-sensitive name; if a row holds duplicate names,
        /// FirstOrDefault picks the first entry.
        /// </summary>
        private bool MatchingName(TableRowDataTargetValueDTO v)
        {
            return v.Name == this.GetTargetSchema().Name;
        }
    }

    class TableTargetExpectedProperty : TableRiskAnalysisBase
    {
        /// <summary>
        /// Client-side property definition for a target value in the client.
        /// </summary>
        public TableTargetExpectedProperty(TableTargetSchemaDTO publishedTargetDef) : base(publishedTargetDef, publishedTargetDef.Name + ColumnNameParser.ExpectedValueHint)
        {
        }

        public override string DisplayName
        {
            get
            {
                if (GetTargetSchema().UnitType != GalteZa.DorvetecUnitType.Unspecified)
                    return $"Expected ({Csv.UnitConverter.ToDescription(global::TransformScopes.UnitConverter.ToSchemaUnitType(GetTargetSchema().UnitType), 0)})";
                return "Expected";
            }
        }

        public override Type PropertyType
        {
            get
            {
                // The declared type mirrors the conversions in GetValue; Real and every other data
                // type fall back to double.
                switch (GetTargetSchema().DataType)
                {
                    case TableTargetDataType.DateTime:
                        return typeof(DateTime);
                    case TableTargetDataType.Integer:
                        return typeof(int);
                    case TableTargetDataType.Boolean:
                        return typeof(bool);
                }
                return typeof(double);
            }
        }

        public override object GetValue(object component)
        {
            // The component is the table row data DTO - the type is Object to avoid support reference from client. 
            var row = (TableRowDataDTO)component;
            // Integer and boolean targets are converted as in the plan value column.
            var value = row?.TargetValues?.FirstOrDefault(this.MatchingName)?.RiskExpectedValue;
            if (value is double d && GetTargetSchema().DataType == TableTargetDataType.Integer)
                return (int)d;
            if (value is double db && GetTargetSchema().DataType == TableTargetDataType.Boolean)
                return db > 0.0;
            return value;
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                var attributes = new List<Attribute>(base.AttributeArray);
                // Unlike the plan value column, every non-DateTime target gets a format here, so
                // integer and boolean expected values also carry the schema format or {0:N4}.
                if (GetTargetSchema().DataType != TableTargetDataType.DateTime)
                    attributes.Add(new DisplayFormatAttribute{DataFormatString = (String.IsNullOrEmpty(GetTargetSchema().DisplayFormat) ? "{0:N4}" : GetTargetSchema().DisplayFormat)});
                return attributes.ToArray();
            }
        }

        private bool MatchingName(TableRowDataTargetValueDTO v)
        {
            return v.Name == GetTargetSchema().Name;
        }
    }

    class TableTargetWithinBoundsProperty : TableRiskAnalysisBase
    {
        /// <summary>
        /// Client-side property definition for a target value within bounds percentage in the client.
        /// </summary>
        public TableTargetWithinBoundsProperty(TableTargetSchemaDTO publishedTargetDef) :base(publishedTargetDef, publishedTargetDef.Name + ColumnNameParser.WithinBoundsHint)
        {
            // The readonly field already holds "Within Bounds" from its initializer, which runs
            // before this body; a non-empty schema label replaces it, and DisplayName then appends
            // " Probability" to whichever text remains.
            if(!String.IsNullOrEmpty(GetTargetSchema().WithinBoundsLabel)) 
                _displayName = GetTargetSchema().WithinBoundsLabel;
        }

        /// <summary>
        /// This replaces rather than extends the base attribute set, so the column carries only the
        /// risk probability marker.
        /// </summary>
        public override System.ComponentModel.AttributeCollection Attributes
        {
            get
            {
                var attributes = new List<Attribute>();
                attributes.Add(new RiskProbabilityAttribute());
                return new System.ComponentModel.AttributeCollection(attributes.ToArray());
            }
        }

        public override object GetValue(object component)
        {
            // The component is the table row data DTO - the type is Object to avoid support reference from client. 
            var row = (TableRowDataDTO)component;
            var value = row?.TargetValues?.FirstOrDefault(this.MatchingName)?.RiskWithinBoundsProbability;
            // This is a nullable comparison: a missing value is not equal to 0.0, so only an
            // actual zero returns null here, while the missing case falls through to the final
            // return, which also yields null.
            if (value == 0.0)
            {
                // Not applicable - return null.
                return null;
            }
            // A stored 85.0 becomes 0.85, the fraction form of the percentage.
            if (value.HasValue)
            {
                // This is already in the correct scale format of 0% - 100% so just divide by 100.
                return value.Value / 100.0;
            }
            else
                return value;
        }

        public override Type PropertyType
        {
            get { return typeof(double); }
        }

        public override string DisplayName => _displayName + " Probability";

        private bool MatchingName(TableRowDataTargetValueDTO v)
        {
            return v.Name == GetTargetSchema().Name;
        }

        private readonly string _displayName = "Within Bounds";

    }
}
