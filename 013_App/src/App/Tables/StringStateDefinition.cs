/*
 * Defines a string-typed state column with an editable initial value. It reports string as its
 * table type and supports dimensions but no unit type or display format. The initial value is
 * exposed in the property grid, through the IStringStateDefinition interface and as an XML
 * attribute. CreateInstance builds the run-time factory for the column.
 */
using AgentStatistics;
using System;
using System.Xml;
using AddInContexts;
using App.Expressions3;
using App.Model;
using Csv;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Tables
{
    internal class StringStateDefinition : StateVariable2, GalteZa.IStringStateDefinition, GalteZa.IStateDefinition, GalteZa.IStringTableStateColumn
    {
        /// <summary>
        /// NumericDataType.None is passed because the column holds strings, not numbers.
        /// </summary>
        public StringStateDefinition(string strName, bool isTableState, bool isTimeDriven)
            : base(strName, isTableState, isTimeDriven, NumericDataType.None)
        {
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.aNB();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.aNa();
        }

        protected override bool SupportsDimensions
        {
            get
            {
                return true;
            }
        }

        protected override bool SupportsUnitType
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsDisplayFormat
        {
            get
            {
                return false;
            }
        }

        public override int IconIndex
        {
            get
            {
                return 11;
            }
        }

        protected override int LastPropertyNumber
        {
            get
            {
                return base.LastPropertyNumber - 1;
            }
        }

        /// <summary>
        /// Builds the base items, then removes any existing initial-value item, matched by name
        /// through NameComparer.a. It adds an editable one under a new category whose getter and
        /// setter call GetInitialValue and SetInitialValue, and finally moves special properties
        /// last.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext rules)
        {
            base.GetGridPropertyItemList(items, rules);

            PropertyGridItem categoryPropItem = items.AddCategory(ResourceStrings.df());

            items.RemoveAll(delegate(PropertyGridItem item) { return NameComparer.a(item.HtD, ResourceStrings.aKc()); });
            items.Add(new PropertyGridItem(ResourceStrings.aKc(), categoryPropItem, this.GetInitialValue(),
                        string.Empty, PropertyGridFeel.edit, ResourceStrings.ajz(), new GridPropertyBase<String>(() => this.GetInitialValue(), value => this.SetInitialValue(value), null, null, null, null, null, null, null)));
            MoveSpecialPropertiesLast(items, rules);

            return items;
        }

        /// <summary>
        /// Starts empty; SetInitialValue keeps it non-null, while LoadInitialValue stores what the
        /// XML reader passes.
        /// </summary>
        private string initialValue = string.Empty;
        public string GetInitialValue()
        {
            return initialValue;
        }
        /// <summary>
        /// Null becomes empty, and a property-changed notification is raised under the
        /// initial-value name.
        /// </summary>
        public void SetInitialValue(string value)
        {
            this.initialValue = value ?? string.Empty;
            base.NotifyPropertyChanged(ResourceStrings.aKc());
        }
        /// <summary>
        /// Used while reading XML; stores the value without raising a change notification.
        /// </summary>
        private void LoadInitialValue(string value)
        {
            this.initialValue = value;
        }
        public override StateValueProperty CreateInstance(StateValueList filtrationCriteria)
        {
            return new global::App.Tables.StateRunSpaceFactory(this, filtrationCriteria);
        }

        public override Type TableType
        {
            get { return typeof(String); }
        }

        /// <summary>
        /// Counts whenever an element type is given; a null element type never counts.
        /// </summary>
        internal override bool ColumnCountsForArraySize(PropertyDefinition elementType)
        {
            return elementType != null; //Add columns as we need them.
        }

        /// <summary>
        /// The initial value is written by WriteXmlAttributes as InitialStringValue.
        /// </summary>
        protected override bool WriteOutValueInXml { get { return false; } }

        protected override void WriteXmlAttributes(XmlWriter xw, XmlWriteContext id)
        {
            // Only null is skipped, so an empty initial value is still written.
            if (this.GetInitialValue() != null)
            {
                XmlHelper.B(xw, "InitialStringValue", this.GetInitialValue());
            }
            base.WriteXmlAttributes(xw, id);
        }

        protected override void ReadXmlAttributes(XmlReader xr, LoadContext fileVersion)
        {
            // Reads InitialStringValue before the base attributes, matching the write order.
            XmlHelper.A(xr, "InitialStringValue", this.LoadInitialValue);
            base.ReadXmlAttributes(xr, fileVersion);
        }

        #region IStringStateDefinition Members

        /// <summary>
        /// Reads return the field directly; writes go through SetInitialValue, so null becomes
        /// empty and the change is announced.
        /// </summary>
        string GalteZa.IStringStateDefinition.InitialValue
        {
            get
            {
                return this.initialValue;
            }
            set
            {
                this.SetInitialValue(value);
            }
        }

        #endregion
    }
}
