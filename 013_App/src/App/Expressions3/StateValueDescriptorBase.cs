/*
 * Describes a read-only, display-ready state value of a table row for component-model binding.
 * GetValue resolves the row's table definition, and the subclass's GetValueFrom returns the raw
 * value at the row's index. ConvertValue turns key values into display form and numbers into the
 * configured units. DisplayName and AttributeArray give grids the escaped column name with its
 * unit label, a display format and classification attributes. Setting, resetting and serializing
 * are disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using App.Bindings;
using App.Model;
using App.Properties;
using App.Tables;
using Csv;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;

namespace App.Expressions3
{
    internal abstract class StateValueDescriptorBase : PropertyDescriptor
    {
        /// <summary>
        /// Subclasses choose where the raw value comes from, given the table definition, the row
        /// index and the column.
        /// </summary>
        protected internal abstract object GetValueFrom(TableDefinition world, int inRecordIndex, StateVariable2 column);
        private StateVariable2 column;
        private IUnitContext units;

        /// <summary>
        /// The descriptor name is the column name followed by the suffix; a column Level with
        /// suffix _Plan is named Level_Plan.
        /// </summary>
        public StateValueDescriptorBase(StateVariable2 col, IUnitContext indexes, string explicitSuffix)
            : base(string.Concat(col.Name, explicitSuffix), null)
        {
            column = col;
            units = indexes;
        }
        internal StateVariable2 GetColumn()
        {
            return column;
        }
        internal StateVariable2 A() => GetColumn();

        internal IUnitContext GetUnits()
        {
            return units;
        }
        public override string DisplayName
        {
            get
            {
                // A unit label is added in parentheses only for a non-default unit type on a
                // non-DateTime column when unit settings are present.
                string result = App.ResourceLocations.CsvEscaping.A(column.Name);
                UnitType uType = column.GetUnitTypeForParameter(-1);
                if (uType != default(UnitType) && column.DataType != NumericDataType.DateTime && units != null)
                {
                    result += String.Format(" ({0})",UnitConverter.A(uType, units.GetUnitsFor(uType)));
                }
                return result;
            }
        }
        protected override Attribute[] AttributeArray
        {
            get
            {
                // Only Real columns get a display format; a missing one is replaced by an empty
                // string.
                string displayFormat = null;
                if (column.DataType == NumericDataType.Real)
                {
                    displayFormat = column.GetDisplayFormat();
                    if (string.IsNullOrEmpty(displayFormat))
                    {
                        //Needs a blank display format to tell ElementSpreadsheet/ResultsTableModel this is a real so use default
                        displayFormat = "";
                    }
                }

                List<Attribute> attrList = new List<Attribute>();
                attrList.Add(new DisplayNameAttribute(this.DisplayName));
                // A DisplayFormatAttribute and the custom format hint are added only for a
                // non-empty format.
                if (!string.IsNullOrEmpty(displayFormat))
                {
                    attrList.Add(new DisplayFormatAttribute() { DataFormatString = displayFormat });
                    if (displayFormat != "")
                    {
                        attrList.Add(new CustomDisplayFormatHintAttribute());
                    }
                }
                // Both classification tests are independent, so each attribute is added whenever
                // its own test holds.
                if (column is TableKeyProperty) { attrList.Add(new ClassificationAttribute(RuleSeverity.CoA)); } //Should not filter, all allowable for FK
                if (column.GetContainingTable()?.GetScopeContext().GetKeyState() == column) { attrList.Add(new ClassificationAttribute(RuleSeverity.COZ)); } //Should filter on those available in Elements

                return attrList.ToArray();
            }
            set { base.AttributeArray = value; }
        }
        public override bool CanResetValue(object component)
        {
            return false;
        }
        public override Type ComponentType
        {
            get { return typeof(TableRow); }
        }
        /// <summary>
        /// Non-null values of key columns go through the key column's ConvertToDisplay and skip
        /// units. Otherwise a double or int is converted from the base unit into the chosen unit
        /// under the same conditions as the display-name label. Other types, null and DateTime
        /// columns are returned unchanged.
        /// </summary>
        protected object ConvertValue(object initial)
        {
            //FK units are stored as strings and do not support unit conversions
            TableKeyProperty fkCol = column as TableKeyProperty;
            if (fkCol != null && initial != null)
            {
                return fkCol.ConvertToDisplay(initial);
            }

            UnitType uType = column.GetUnitTypeForParameter(-1);
            if (uType != default(UnitType) && column.DataType != NumericDataType.DateTime && units != null)
            {
                if (initial is Double)
                {
                    double unitConvertedValue = (double)initial;
                    initial = UnitConverter.ConvertFromBase(uType, units.GetUnitsFor(uType), units.UnitConversions, unitConvertedValue);
                }
                else if (initial is int)
                {
                    int unitConvertedValue = (int)initial;
                    initial = UnitConverter.ConvertFromBase(uType, units.GetUnitsFor(uType), units.UnitConversions, unitConvertedValue);
                }
            }
            return initial;
        }
        /// <summary>
        /// The row's dvn editor supplies the table definition, and the row's dvP is passed as the
        /// row index.
        /// </summary>
        public override object GetValue(object component)
        {
            TableRow elemData = component as TableRow;
            TableDefinition gtw = (elemData.dvn as TableEditor).definition as TableDefinition;
            object initial = GetValueFrom(gtw, elemData.dvP, column);
            return this.ConvertValue(initial);
        }
        public override bool IsReadOnly
        {
            get { return true; }
        }
        public override Type PropertyType
        {
            get
            {
                TableKeyProperty fkCol = this.GetColumn() as TableKeyProperty;
                if (fkCol != null)
                {
                    return typeof(string); //return the string value held by the FK, don't traverse to near side
                }
                // Non-key columns report their own TableType, for example string for a string
                // state column.
                return column.TableType;
            }
        }
        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

}
