/*
 * Describes one state variable at definition level. It holds the element, the owning list, and
 * either a fixed number or a link to a numeric property of the parent, plus the text that sets
 * them. ApplyText parses that text into the fixed number or the link, and EvaluateFor resolves
 * whichever is set against a run space. CreateStateRunSpace chooses a concrete state class from
 * the data type and from whether the element has dimensions or a bound name, then initializes it.
 * The grid accessors edit the fixed number and tell the owning element about the change.
 */
using AgentStatistics;
using App.Elements;
using App.Properties;
using App.Facility;
using App.Memory;
using App.Expressions3;
using AddInContexts;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Drawing;
using ValueProviders;

namespace App.Model
{
    internal class StateValueProperty : IGridItemProvider, IAutoCompleteSource
    {
        public StateVariable2 Element;
        public StateValueList Owner;

        /// <summary>
        /// Returns Element.
        /// </summary>
        public StateVariable2 dYS => Element;

        /// <summary>
        /// Raw text as entered. ApplyText reads it and must find it non-null.
        /// </summary>
        protected string TextValue;

        /// <summary>
        /// When null, GetNumericValue falls back to Element.GetConvertedValue.
        /// </summary>
        private Double? fixedValue;
        /// <summary>
        /// When non-null, EvaluateFor reads the linked property instead of any number.
        /// </summary>
        public NumericPropertyDefinition LinkedVariable;

        public StateValueProperty(StateVariable2 element, StateValueList owner)
        {
            Owner = owner;
            Element = element;
            LinkedVariable = null;

            fixedValue = null;
        }

        internal void SetElement(StateVariable2 element)
        {
            Element = element;
        }

        /// <summary>
        /// Clears the link so EvaluateFor uses the number. TextValue is not updated.
        /// </summary>
        public void SetNumericValue(Double value)
        {
            fixedValue = value;
            LinkedVariable = null;
            OnValueChanged();
        }
        /// <summary>
        /// Ignores LinkedVariable, so a linked state still reports its fixed or element value here.
        /// </summary>
        public Double GetNumericValue()
        {
            if (fixedValue.HasValue)
            {
                return fixedValue.Value;
            }
            else
            {
                return Element.GetConvertedValue();
            }
        }
        protected virtual void OnValueChanged()
        {

        }

        public UnitType GetUnitType()
        {
            return Element.ResolveUnitType(Owner.Element.propertyGroup);
        }

        public virtual string[] GetListValues()
        {
            return null;
        }

        /// <summary>
        /// Builds a Real, Integer or Boolean grid item, with Boolean showing any nonzero value as
        /// true. Any other data type, DateTime included, throws InvalidOperationException.
        /// </summary>
        public virtual PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions)
        {
            switch (Element.DataType)
            {
                case NumericDataType.Real:
                    return new PropertyGridItem(Element.StateName, ResourceStrings.GetStateCategory(), GetNumericValue(), Element.NumericValue, Dorvetec.PropertyGridFeel.none, Element.DisplayName, Element.Description, new GridPropertyBase<Double>(GetGridDoubleValue, SetGridDoubleValue, null, null, null, null, null, null, null));
                case NumericDataType.Integer:
                    return new PropertyGridItem(Element.StateName, ResourceStrings.GetStateCategory(), GetNumericValue(), Element.NumericValue, Dorvetec.PropertyGridFeel.none, Element.DisplayName, Element.Description, new GridPropertyBase<Int32>(GetGridIntegerValue, SetGridIntegerValue, (PropertyValidator<Int32>)null, (Func<String[]>)null, (Func<String>)null, (Func<Boolean>)null, (Func<Boolean>)null, (Func<IObjectCollection>)null, (Func<Color>)null));
                case NumericDataType.Boolean:
                    return new PropertyGridItem(Element.StateName, ResourceStrings.GetStateCategory(), GetNumericValue() != 0, Element.NumericValue, Dorvetec.PropertyGridFeel.none, Element.DisplayName, Element.Description, new GridPropertyBase<Boolean>(GetGridBooleanValue, SetGridBooleanValue, null, null, null, null, null, null, null));
            }
            throw new InvalidOperationException();
        }

        public virtual void AlternateGetGridItemProperties(PropertyDefinitionSet definitions, GridItemList items)
        {

        }

        public virtual String GetText()
        {
            return TextValue;
        }
        public virtual void SetText(String text)
        {
            TextValue = text;
            ApplyText();
        }

        /// <summary>
        /// Returns null on success or an error message. Spaces are removed first. Empty text clears
        /// the fixed value but keeps any link. A number parsed with the invariant culture becomes
        /// the fixed value and drops the link, so " 2.5 " gives 2.5, while "1,5" fails the parse
        /// and is looked up as a name. A name is matched exactly against the parent's property
        /// definitions. A numeric match sets the link, which EvaluateFor prefers over any fixed
        /// value, and a non-numeric match clears it. An unknown name changes nothing.
        /// </summary>
        public String ApplyText()
        {
            String local = RemoveSpaces(TextValue);
            if (local == "")
            {
                fixedValue = null;
            }
            else
            {
                Double result;
                if (Double.TryParse(local, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    fixedValue = result;
                    LinkedVariable = null;
                    return null;
                }
                else
                {
                    foreach (PropertyDefinition prop in Owner.Element.Parent.GetPropertyDefinitions())
                    {
                        if (prop.Name == local)
                        {
                            LinkedVariable = prop as NumericPropertyDefinition;
                            if (LinkedVariable == null)
                            {
                                return ResourceStrings.GetNotNumericPropertyMessage();
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                    return ResourceStrings.GetUnknownPropertyMessage();
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the space character, not tabs, compacting in place, so "1 0 0" becomes
        /// "100".
        /// </summary>
        public String RemoveSpaces(String text)
        {
            if (text == "")
            {
                return "";
            }
            Char[] chars = text.ToCharArray();
            Int32 j = 0;
            foreach (Char c in chars)
            {
                if (c != ' ')
                {
                    chars[j++] = c;
                }
            }
            return new String(chars, 0, j);
        }

        /// <summary>
        /// A link is resolved by the property's index in the run space's own property group and
        /// evaluated in its parent object run space. Otherwise the fixed or element value is
        /// returned.
        /// </summary>
        public Double EvaluateFor(ObjectRunSpace runSpace)
        {
            if (LinkedVariable != null)
            {
                return (Double)((NumericProperty)(runSpace.Definition.propertyGroup[LinkedVariable.PropertyIndex])).GetValue(null, runSpace.ParentObjectRunSpace2);
            }
            else
            {
                return GetNumericValue();
            }
        }

        /// <summary>
        /// The owning element is used directly when the run space belongs to it; an object run
        /// space asks the owning element for its matching run space. Any other run space, or no
        /// match, gives null.
        /// </summary>
        public StateRunSpace GetStateRunSpace(ElementRunSpace runSpace)
        {
            var foreignState = Owner.Element;
            ElementRunSpace trueOwner = null;
            if (ReferenceEquals(runSpace.Definition, foreignState))
            {
                trueOwner = runSpace;
            }
            else if (runSpace is ObjectRunSpace objectRunSpace)
            {
                trueOwner = foreignState.GetRunSpace(objectRunSpace);
            }

            if (trueOwner != null)
            {
                return trueOwner.StateRunSpaces[Element.IntegerValue];
            }
            return null;
        }

        /// <summary>
        /// Either dimensions or a bound name select the array-style state classes below.
        /// </summary>
        protected Boolean HasDependencies()
        {
            return Element.GetDimensions() > 0 || Element.GetBoundName() != null;
        }

        /// <summary>
        /// Integer gives ArrayValueInitializer or IntegerCell, and Boolean gives BooleanArrayTable
        /// or BooleanStateVariable. DateTime picks a double-backed or DateTime-backed class
        /// depending on the run-space context. Real and any other type fall to DoubleArrayState or
        /// DoubleState. Each result runs Initial initialization before it is returned.
        /// </summary>
        public virtual StateRunSpace CreateStateRunSpace(ElementRunSpace runSpace)
        {
            StateRunSpace result = null;
            switch (Element.DataType)
            {
                case NumericDataType.Integer:
                    if (HasDependencies())
                    {
                        result = new ArrayValueInitializer(this, runSpace);
                    }
                    else
                    {
                        result = new IntegerCell(this, runSpace);
                    }
                    break;
                case NumericDataType.Boolean:
                    if (HasDependencies())
                    {
                        result = new BooleanArrayTable(this, runSpace);
                    }
                    else
                    {
                        result = new BooleanStateVariable(this, runSpace);
                    }
                    break;
                case NumericDataType.DateTime:
                    if (HasDependencies())
                    {
                        if (runSpace.GetRunSpaceContext().UsesNumericDateTimes())
                        {
                            result = new NullableDoubleArrayTable(this, runSpace);
                        }
                        else
                        {
                            result = new NullableDateTimeArrayTable(this, runSpace);
                        }
                    }
                    else
                    {
                        if (runSpace.GetRunSpaceContext().UsesNumericDateTimes())
                        {
                            result = new NullableDoubleDateStateVariable(this, runSpace);
                        }
                        else
                        {
                            result = new NullableDateTimeStateVariable(this, runSpace);
                        }
                    }
                    break;
                default:
                    if (HasDependencies())
                    {
                        result = new DoubleArrayState(this, runSpace);
                    }
                    else
                    {
                        result = new DoubleState(this, runSpace);
                    }
                    break;
            }
            result.InitializeStateImpl(StateRunSpace.InitializationKind.Initial);
            return result;
        }

        public IAutoCompleteSource GetAutoCompleteObject(String text, AutoCompleteOptions options, FacilityModel facility)
        {
            return Element.GetAutoCompleteObject(text, options, facility);
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel facility)
        {
            Element.GetAutoCompleteChoices(choices, options, facility);
        }

        private Double GetGridDoubleValue()
        {
            return GetNumericValue();
        }
        /// <summary>
        /// Writes the fixed number, then notifies the owning element. A null Owner or Element skips
        /// the notification, but the value is still set.
        /// </summary>
        private void SetGridDoubleValue(Double value)
        {
            SetNumericValue(value);
            var runSpace = Owner?.Element;
            runSpace?.NotifyStateInstanceValueChanged();
        }
        private Int32 GetGridIntegerValue()
        {
            // The cast truncates toward zero, so 2.7 shows as 2.
            return (Int32)GetNumericValue();
        }
        private void SetGridIntegerValue(Int32 value)
        {
            SetNumericValue(value);
            var runSpace = Owner?.Element;
            runSpace?.NotifyStateInstanceValueChanged();
        }

        private Boolean GetGridBooleanValue()
        {
            return GetNumericValue() != 0;
        }
        /// <summary>
        /// Stores true as 1 and false as 0; the getter reads any nonzero value as true.
        /// </summary>
        private void SetGridBooleanValue(Boolean value)
        {
            SetNumericValue(value ? 1 : 0);
            var runSpace = Owner?.Element;
            runSpace?.NotifyStateInstanceValueChanged();
        }
    }
}
