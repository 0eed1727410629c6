/*
 * Defines grid columns that each read one target's data out of a TableRowDataDTO row: the plan
 * status, the plan value, the risk expected value and the within-bounds probability. Every column
 * finds its value by matching the schema's target name against the row's TargetValues. The value
 * and expected columns turn stored doubles into int or bool when the target's data type asks for
 * it, and they add a display format attribute for numeric output.
 */
using App.OwnerGantt;
using Helpers;
using GalteZa;
using BrideLin.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using UnitConverter = Csv.UnitConverter;

namespace App.Tables.Columns
{
    /// <summary>
    /// Plan status column
    /// </summary>
    internal class PlanStatusColumn : TablePlanBase
    {
        /// <summary>
        /// The property name is the target name plus a per-kind suffix, so each target gets a
        /// distinct name for its status, value, expected and probability columns.
        /// </summary>
        public PlanStatusColumn(TableTargetSchemaDTO target) : base(target, string.Concat(target.Name, SuffixHelper.StatusSuffix))
        {
        }

        public override string DisplayName => "Status";

        public override Type PropertyType => typeof(string);

        public override object GetValue(object component)
        {
            var result = (TableRowDataDTO)component;
            // A null row, null TargetValues or no entry with a matching name all give null; if
            // names repeat, the first match wins.
            return result?.TargetValues?
                .FirstOrDefault(v => v.Name == GetTargetSchema().Name)?.PlanStatus;
        }
    }

    /// <summary>
    /// Plan value column.
    /// </summary>
    internal class ValueColumn : TablePlanBase
    {
        public ValueColumn(TableTargetSchemaDTO target) : base(target, string.Concat(target.Name, SuffixHelper.ValueSuffix))
        {
        }

        /// <summary>
        /// The unit name in brackets is added only when the schema's unit type differs from the
        /// enum default, for example "Value (unit)"; otherwise the header is just "Value".
        /// </summary>
        public override string DisplayName =>
            (GetTargetSchema().UnitType != default(DorvetecUnitType)) ?
            string.Format("Value ({0})", UnitConverter.GetUnitName(UnitTypeConverter.ToDorvetecUnitType(GetTargetSchema().UnitType), 0)) :
            "Value";

        public override object GetValue(object component)
        {
            var result = (TableRowDataDTO)component;
            var value = result?.TargetValues?
                .FirstOrDefault(v => v.Name == GetTargetSchema().Name)?.PlanValue;

            if (value != null)
            {
                // Convert output value to expected type
                switch (GetTargetSchema().DataType)
                {
                    // For Integer targets a double is cast, which truncates toward zero: 2.9
                    // becomes 2 and -2.9 becomes -2. Values that are not doubles fall through
                    // unchanged.
                    case TableTargetDataType.Integer:
                        if (value is double)
                        {
                            double val = (double)value;
                            return (int)val;
                        }
                        break;
                    case TableTargetDataType.Boolean:
                        if (value is double)
                        {
                            double val = (double)value;
                            // For Boolean targets any positive double counts as true, so 0.5 gives
                            // true while 0 and negatives give false.
                            return val > 0;
                        }
                        break;
                    default:
                        break;
                }
            }
            return value;
        }

        public override Type PropertyType => this.GetValueType();

        #region AttributeArray
        protected override Attribute[] AttributeArray
        {
            get
            {
                var list = new List<Attribute>(base.AttributeArray);
                // Only Real targets get a format. With no schema format, "{0:N4}" shows four
                // decimals, so 1234.5 displays as 1,234.5000 in a culture that uses commas.
                if (GetTargetSchema().DataType == TableTargetDataType.Real)
                {
                    list.Add(
                        new DisplayFormatAttribute()
                        {
                            DataFormatString = string.IsNullOrEmpty(GetTargetSchema().DisplayFormat) ? "{0:N4}" : GetTargetSchema().DisplayFormat
                        });
                }
                return list.ToArray();
            }
        }
        #endregion
    }

    /// <summary>
    /// Risk plan expected value column.
    /// </summary>
    internal class ExpectedColumn : TableTargetRiskAnalysisBase
    {
        public ExpectedColumn(TableTargetSchemaDTO target) : base(target, string.Concat(target.Name, SuffixHelper.RiskAverageSuffix))
        {
        }

        public override string DisplayName =>
            (GetTargetSchema().UnitType != default(DorvetecUnitType)) ?
            string.Format("Expected ({0})", UnitConverter.GetUnitName(UnitTypeConverter.ToDorvetecUnitType(GetTargetSchema().UnitType), 0)) :
            "Expected";

        /// <summary>
        /// DateTime, Integer and Boolean map to their CLR types, and every other data type maps to
        /// double, matching the int and bool conversions done in GetValue.
        /// </summary>
        public override Type PropertyType =>
            GetTargetSchema().DataType == TableTargetDataType.DateTime ? typeof(DateTime) :
            GetTargetSchema().DataType == TableTargetDataType.Integer ? typeof(int) :
            GetTargetSchema().DataType == TableTargetDataType.Boolean ? typeof(bool) : typeof(double);

        public override object GetValue(object component)
        {
            var result = (TableRowDataDTO)component;
            var value = result?.TargetValues?
                .FirstOrDefault(v => v.Name == GetTargetSchema().Name)?.RiskExpectedValue;
            // Integer and boolean targets are converted as in the plan value column.
            if (value is double d && GetTargetSchema().DataType == TableTargetDataType.Integer)
                return (int)d;
            if (value is double db && GetTargetSchema().DataType == TableTargetDataType.Boolean)
                return db > 0;
            return value;
        }

        #region AttributeArray
        protected override Attribute[] AttributeArray
        {
            get
            {
                var list = new List<Attribute>(base.AttributeArray);
                // Unlike the plan value column, the format is added for every data type except
                // DateTime, including Integer and Boolean.
                if (GetTargetSchema().DataType != TableTargetDataType.DateTime)
                {
                    list.Add(
                        new DisplayFormatAttribute()
                        {
                            DataFormatString = string.IsNullOrEmpty(GetTargetSchema().DisplayFormat) ? "{0:N4}" : GetTargetSchema().DisplayFormat
                        });
                }
                return list.ToArray();
            }
        }
        #endregion
    }

    /// <summary>
    /// Risk probabliilty column.
    /// </summary>
    internal class RiskProbabilityColumn : TableTargetRiskAnalysisBase
    {
        public RiskProbabilityColumn(TableTargetSchemaDTO target) : base(target, string.Concat(target.Name, SuffixHelper.RiskProbabilitySuffix))
        {
            // A non-empty schema label replaces the default "Within Bounds". The field initializer
            // runs before this constructor body, so the assignment here is the one that sticks.
            if (!string.IsNullOrEmpty(GetTargetSchema().WithinBoundsLabel))
            {
                this.withinBoundsLabel = GetTargetSchema().WithinBoundsLabel;
            }
        }

        private readonly String withinBoundsLabel = "Within Bounds";

        #region Attributes
        /// <summary>
        /// Returns a fresh collection holding only a RiskProbabilityAttribute; no base attributes
        /// are carried over.
        /// </summary>
        public override System.ComponentModel.AttributeCollection Attributes
        {
            get
            {
                return new System.ComponentModel.AttributeCollection(
                    new System.Attribute[1]
                {
                    new BrideLin.RiskProbabilityAttribute(),
                });
            }
        }
        #endregion

        public override object GetValue(object component)
        {
            var result = (TableRowDataDTO)component;
            var value = result?.TargetValues?
                .FirstOrDefault(v => v.Name == GetTargetSchema().Name)?.RiskWithinBoundsProbability;

            // Not a risk field... don't display
            if (value == null || value == 0)
            {
                // A stored probability of exactly zero is treated the same as a missing one, so
                // the cell is left blank.
                return null;
            }

            // The stored value is a percentage and is shown as a fraction: 87.5 becomes 0.875.
            return value != null ? (object)(value.Value / 100d) : value;
        }

        public override Type PropertyType => typeof(Double);

        /// <summary>
        /// With the default label the header reads "Within Bounds Probability".
        /// </summary>
        public override string DisplayName => withinBoundsLabel + " Probability";
    }
}
