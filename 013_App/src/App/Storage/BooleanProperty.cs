using Dorvetec;
using System;
using PropertyGrid;
using App.Properties;
using App.Facility;
using App.Model;
using Csv;
using AddInContexts;
using ValueProviders;
using AutoCompleteProviders;
using App.Elements;

namespace App.Storage
{
    /// <summary>
    /// Represents a Boolean property which may be true or false.
    /// </summary>
    class BooleanProperty : NumericProperty, IGridItemProvider
    {
        #region Private and Internal Data and Methods

        /// <summary>
        /// Parsed value, kept in step with RealValue (true = 1.0, false = 0.0) by CompileValue and
        /// SetBooleanValue.
        /// </summary>
        bool m_BooleanValue;

        #endregion

        #region Public Constructor

        /// <summary>
        /// Initializes constructor with the passed-in owner and value.
        /// </summary>
        /// <param name="iiOwner">The object that owns this property.</param>
        /// <param name="iiSpecificValue">A value representing the specific value of the property - what is specified in the model.</param>
        public BooleanProperty(BooleanPropertyDefinition iiOwner, TableRow iiSpecificValue)
            : base(iiOwner, iiSpecificValue)
        {
        }

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Returns properties about this value suitable for building a PropertyGridItem.
        /// </summary>
        public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet iiUserElement)
        {
            return new PropertyGridItem(
                GetDefinition().Name,
                GetDefinition().GetCategory(iiUserElement),
                SpecificValue,
                ContextSpecificValue(iiUserElement),
                PropertyGridFeel.list,
                GetDefinition().GetDisplayName(iiUserElement),
                GetDefinition().GetDescription(iiUserElement, false),
                new ReferencePropertyItem<string>(this, m_PropertyGridPropertyAccessGetter, m_PropertyGridPropertyAccessSetter, GetGridListValues, GetCandidatePropertyReferences)
                );
        }

        /// Returns the native object associated with this expression.
        public override object GetNativeObject()
        {
            // Hands back the cached bool, so a property reference compiles to false here; the
            // referenced value is resolved only in EvaluateBoolean.
            return m_BooleanValue;
        }

        /// <summary>
        /// Returns the result of the expression as an object type.
        /// </summary>
        public override object GetObjectValue
        {
            get { return m_BooleanValue; }
        }

        /// <summary>
        /// Indicates whether this value can change its actual value due to default property change.
        /// </summary>
        public override Boolean CanChangeValueDueToDefaultChange { get { return true; } }

        /// <summary>
        /// Compiles the string provided for the expression and returns any error message encountered.
        /// </summary>
        /// <returns>Returns null if no errors are detected during compilation.</returns>
        public override string CompileValue()
        {
            ResetCompileState();
            // Reset before parsing so that a reference or a rejected text leaves the value false.
            m_BooleanValue = false;
            string Value = o(ExpressionText);

            // Checked before the literals, so a valid Boolean property reference is accepted as is
            // and RealValue is not set.
            if (IsPropertyReference<NumericPropertyDefinition>(Value, PropertyInstance.PropertyFlags.Boolean))
            {
                return null;
            }

            if (NameComparer.AreEqual(ExpressionText, "True"))
            {
                RealValue = 1.0;
                m_BooleanValue = true;
                return null;
            }

            if (NameComparer.AreEqual(ExpressionText, "False"))
            {
                RealValue = 0.0;
                m_BooleanValue = false;
                return null;
            }

            // Only "True" and "False" are accepted; any other text, empty included, yields this
            // error and the value stays false.
            return ResourceStrings.InvalidBooleanValue();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the boolean value of the property.
        /// </summary>
        public void SetBooleanValue(bool value)
        {
            m_BooleanValue = value;
            if (m_BooleanValue)
            {
                RealValue = 1.0;
                return;
            }
            RealValue = 0.0;
        }

        /// <inheritdoc />
        public new bool GetIntegerValue()
        {
            // This hides the base method and returns a bool. For a value that names a property of
            // the model its object stands in, the value comes from that property of the object.
            if (Owner != null && IsAReference())
            {
                NumericProperty sub = ResolveReference(Owner) as NumericProperty;
                if (sub != null)
                {
                    // Only exactly 1.0 counts as true.
                    return sub.GetRealValue() == 1.0;
                }
            }

            return m_BooleanValue;
        }

        /// <inheritdoc />
        public bool EvaluateBoolean(IRunSpaceContext context, ObjectRunSpace runSpace)
        {
            // Without a row context, or on an entity, there is nothing to resolve, so the compiled
            // value is used.
            if (GetRow() == null || Owner is global::AgentModel.AgentInstance)
                return m_BooleanValue;

            var value = GetElementProperty(context, runSpace, -1, true, false) as NumericProperty;

            // An unresolved or non-numeric result reads as false.
            return value != null && value.GetRealValue() == 1.0;
        }

        new public bool A(IRunSpaceContext context, ObjectRunSpace runSpace) => EvaluateBoolean(context, runSpace);

        public bool GetValue(IRunSpaceContext context, ObjectRunSpace runSpace) => EvaluateBoolean(context, runSpace);

        /// <summary>The compiled value, with no run to resolve a reference in (as GetIntegerValue).</summary>
        public bool bK() => GetIntegerValue();

        /// <summary>The value, under the name the resource-usage record reads the object's IncludeInPlanResourceConstraints by.</summary>
        public bool HasSchedule() => bK();

        /// <summary>The value, under the name the schedule's object descriptor reads the object's LogResourceUsage by.</summary>
        public bool ExpandInGrid() => bK();

        /// <summary>
        /// Whether the value's text names a numeric property of the model its object stands in: the
        /// reference CompileValue accepts in place of True or False.
        /// </summary>
        public bool IsBoundToReference() => IsPropertyReference<NumericPropertyDefinition>(o(ExpressionText), PropertyInstance.PropertyFlags.Boolean);

        #endregion

        #region Private Methods
        /// <summary>
        /// The value as specified in the model (the displayed value).
        /// </summary>
        private string SpecificValue
        {
            get { return DisplayValue; }
            set { DisplayValue = value; }
        }
        /// <summary>
        /// The value this property takes under the given definitions when none is specified.
        /// </summary>
        private string ContextSpecificValue(PropertyDefinitionSet iiUserElement)
        {
            return GetDefaultValue(iiUserElement);
        }
        /// <summary>
        /// Whether the text names a property of the kind T, which the value then refers to.
        /// </summary>
        private bool IsPropertyReference<T>(string iiText, PropertyInstance.PropertyFlags iiFlags)
        {
            return A<T>(iiText, iiFlags);
        }
        /// <summary>
        /// Routine for when the property grid's value is read.
        /// </summary>
        private string m_PropertyGridPropertyAccessGetter()
        {
            return SpecificValue;
        }
        /// <summary>
        /// Routine for when the property grid's value is written.
        /// </summary>
        /// <param name="iiNewValue">The new value.</param>
        private void m_PropertyGridPropertyAccessSetter(string iiNewValue)
        {
            SpecificValue = iiNewValue;
        }
        /// <summary>
        /// Routine to provide the property grid with the possible values.
        /// </summary>
        private string[] GetGridListValues()
        {
            return GetListValues();
        }

        #endregion
    }
}
