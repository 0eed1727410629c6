/*
 * Defines a rate state property: a parameter list with a single numeric parameter, the initial
 * rate. That rate can be edited in the property grid, is saved as the InitialRate XML attribute,
 * and is reported in rate units derived from the property's own unit type.
 */
using AgentStatistics;
using System;
using System.Xml;
using AddInContexts;
using App.Expressions3;
using App.Model;
using App.Properties;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Facility
{
    internal class RateProperties : ParameterListPropertyDefinitionBase
    {
        public RateProperties(string name, bool isVisible, bool isEditable) : base(name, isVisible, isEditable)
        {
            // The rate is parameter 0, with a default of 0; RateValue and GetUnitTypeForParameter
            // both depend on that index.
            AddParameter("Rate", 0d, ResourceStrings.RateParameterName);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public double RateValue
        {
            get
            {
                // RateValue reads and writes slot 0 of numericValues; the setter raises RateValue
                // change notification after the write.
                return numericValues[0];
            }
            set
            {
                numericValues[0] = value;
                NotifyPropertyChanged("RateValue");
            }
        }

        public override StateValueProperty CreateInstance(StateValueList context)
        {
            return new ObjectItem(this, context);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.RateClassName;
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.RateClassDescription;
        }

        protected override int LastPropertyNumber
        {
            get
            {
                // Reports one fewer than the base's last property number.
                return base.LastPropertyNumber - 1;
            }
        }

        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            base.GetGridPropertyItemList(items, context);
            PropertyGridItem category = items.AddCategory(ResourceStrings.InitialValueCategory);
            // Adds an editable Initial Value item bound to RateValue through getter and setter
            // delegates, so grid edits write straight back to the property. Special properties are
            // then moved to the end.
            items.Add(new PropertyGridItem(ResourceStrings.InitialRateDisplayName, category, RateValue, 0d, PropertyGridFeel.edit, ResourceStrings.InitialRateDescription, new GridPropertyBase<double>(() => RateValue, value => RateValue = value, null, null, null, null, null, null, null)));
            MoveSpecialPropertiesLast(items, context);
            return items;
        }

        public override int IconIndex
        {
            get
            {
                return 1;
            }
        }

        public override UnitType GetUnitTypeForParameter(int index)
        {
            if (index == 0)
            {
                // For the rate parameter, the unit is the rate form of the property's unit type;
                // any other index uses the base rule.
                return ValueFormatter.GetRateUnitType(GetUnitType());
            }
            return base.GetUnitTypeForParameter(index);
        }

        protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context)
        {
            base.WriteXmlAttributes(writer, context);
            // Writes RateValue as InitialRate, with 0 as the default the helper is given.
            XmlHelper.WriteAttribute(writer, "InitialRate", RateValue, 0d);
        }

        protected override void ReadXmlAttributes(XmlReader reader, LoadContext context)
        {
            base.ReadXmlAttributes(reader, context);
            // Reads InitialRate back through a setter delegate, so a loaded value also raises the
            // RateValue change notification.
            XmlHelper.ReadAttribute(reader, "InitialRate", new Action<double>(value => RateValue = value));
        }
    }
}
