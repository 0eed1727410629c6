/*
 * Implements an input parameter whose value comes from a text expression compiled against the
 * owning model. Assigning the text drives the behaviour: it compiles the text and keeps the
 * compiler's tooltip message. It then sends the owner one of two rename notifications depending on
 * whether compilation succeeded, and updates the model only when the text actually differs. The
 * grid, XML reading and the reference listeners all route through that setter, so each path
 * recompiles. Evaluation uses the compiled expression with this parameter's unit type and unit
 * index.
 */
using System;
using System.Xml;
using Dorvetec;
using App.Facility;
using App.Elements;
using AddInContexts;
using Engine;
using PropertyGrid;
using ValueProviders;
using Csv;
using AutoCompleteProviders;
using App.Bindings;
using App.Memory;
using Parsing;
using Resources;

namespace App.Properties
{
    class ExpressionProperty : InputParameter2
    {
        #region Private Members

        private string mString;
        private string toolTipResult;
        /// <summary>
        /// Compiled form of mString; null when the last compilation failed.
        /// </summary>
        private IExpressionEvaluator foreignExpression;
        const string xmlElementName = "InputParameterExpression";
        const string ExpressionXmlElementName = "Expression";

        #endregion

        public ExpressionProperty(FacilityModel pModel) : base(pModel) { }

        protected override string NamePrefix => ExpressionXmlElementName;
        #region IElement interface implementation

        /// <summary>
		/// Type.
		/// </summary>
        public override string ObjectType
        {
            get { return ResourceStrings.qs(); }
        }

        public override int IconIndex => 17;

		public override string GetGridObjectClassName()
        {
            return ResourceStrings.qs();
        }

        /// <summary>
        /// Summary.
        /// </summary>
        public override string Summary
        {
            get { return ExpressionTextValue; }
        }

        public override bool IsHistogramable => false;

		#endregion

		#region Public properties

		/// <summary>
		/// Expression text.
		/// </summary>
		public string ExpressionTextValue
        {
            get
            {
                // After a successful compile the shown text is the evaluator's own string form
                // rather than the raw assigned string.
                if (foreignExpression != null) return foreignExpression.ToString();
                return mString;
            }
            set
            {
                // Computed before the assignment so that re-assigning the same text still
                // recompiles and notifies but skips the model update, as the listeners below rely
                // on.
                bool changed = mString != value;
                mString = value;
                foreignExpression = null;

                toolTipResult = null;
                // The out parameter receives the compiler's message, which the grid later shows as
                // the tooltip for the expression item.
                foreignExpression = ExpressionCompiler.Compile(mString, GetOwner(), true, true, true, out toolTipResult); 
                if (foreignExpression == null)
                {
                    GetOwner().ForwardElementRenamed(this, ResourceStrings.Pk());
                }
                else if (foreignExpression != null)
                {
                    GetOwner().ForwardElementRenamedNotify(this, ResourceStrings.Pk());
                }

                if (changed)
                {
                    GetOwner().Update(FacilityModel.ChangeKind.glt);
                }
                // Summary returns the expression text, so grid listeners are told it changed after
                // every assignment.
                OnPropertyChanged(PropertyNameResolver<IItemDescriptor>.A<string>(i => i.Summary));
            }
        }

        /// <summary>
        /// A null expression text yields an empty description.
        /// </summary>
        public override string Description => ExpressionTextValue ?? string.Empty;

        #endregion

        protected override void AddAdditionalProperties(GridItemList items)
        {
            PropertyGridItem x1 = items.AddCategory(ResourceStrings.df());

            // The expression item edits with autocomplete and reads, writes and gets its tooltip
            // through the private accessors below.
            PropertyGridItem x2 = new PropertyGridItem(ResourceStrings.qT(), x1, ExpressionTextValue, string.Empty, PropertyGridFeel.editWithAutoComplete, ResourceStrings.qt(),
                new GridPropertyBase<string>(GetExpressionText, SetExpressionText, null, null, GetToolTip));
            items.Add(x2);

            // The units item is a child of the expression item; its default text is unit index 0,
            // its choices come from GetUnitNames, and it is given the HasUnits predicate.
            PropertyGridItem x3 = new PropertyGridItem(ResourceStrings.aXp(), x2, UnitConverter.A(UnitType, GetUnitsIndex()), UnitConverter.A(UnitType, 0), PropertyGridFeel.list,
                ResourceStrings.aXQ(), new GridPropertyBase<string>(GetUnitsText, SetUnitsText, null, GetUnitNames, null, HasUnits));
            items.Add(x3);
        }

        /// <summary>
        /// Links change notifications from the compiled expression to the handlers that recompile
        /// the text.
        /// </summary>
        public override IParentObjectListener ChildObjectChangeListener => ReferenceListenerFactory.Create(foreignExpression, OnReferenceChanged, OnReferenceKindChanged);

        protected override ExpressionValue GetSampleValueCore(IRunSpaceContext runContext, ObjectRunSpace objectRunSpace, ElementRunSpace firstRunSpace, ElementRunSpace secondRunSpace, bool flag, UnitConversionsSet conversions, IRuleReporter errorReporter)
        {
            // The parameter's unit type and current unit index are passed along so the evaluator
            // can apply the supplied conversions.
            if (foreignExpression != null)
                return foreignExpression.GetForeignExpressionValue(runContext, objectRunSpace, firstRunSpace, secondRunSpace, UnitType, GetUnitsIndex(), conversions, flag,
                    errorReporter);
            // With no compiled expression the sample is AnyValue rather than an error.
            return ExpressionValue.AnyValue;
        }

        #region xml serialization methods

        public override string XmlElementName => xmlElementName;

        public override void WriteXmlBody(XmlWriter pWriter)
        {
            pWriter.WriteStartElement(ExpressionXmlElementName);
            // Only the text is stored; the compiled form is rebuilt when the text is read back
            // through the setter.
            pWriter.WriteString(ExpressionTextValue);
            pWriter.WriteEndElement();
        }

        public override bool ReadXmlBody(XmlReader pReader, LoadContext pFormat)
        {
            // No action is given for the enclosing element; ReadExpressionElement handles each
            // Expression child.
            return XmlHelper.A(pReader, ExpressionXmlElementName, (XmlHelper.ElementReadAction)null, ReadExpressionElement);
        }

        internal static ExpressionProperty ReadInputParameter(XmlReader pReader, LoadContext pFormat, FacilityModel pModel)
        {
            if (pReader.Name == xmlElementName)
            {
                ExpressionProperty expression = new ExpressionProperty(pModel);
                // The parameter joins the model's input parameter list before its body is read, so
                // it is already in the list when the setter compiles the loaded text.
                pModel.GetInputParameters().Add(expression);
                expression.ReadXml(pReader, pFormat);
                return expression;
            }
            // Returns null when the reader is positioned on a different element name.
            return null;
        }

		#endregion

		private string GetExpressionText()
        {
            return ExpressionTextValue;
        }

        private void SetExpressionText(string a)
        {
            ExpressionTextValue = a;
        }

        private string GetToolTip()
        {
            return toolTipResult;
        }


        private string GetUnitsText()
        {
            return UnitConverter.A(UnitType, GetUnitsIndex());
        }

        private void SetUnitsText(string a)
        {
            SetUnitsIndex(UnitConverter.A(UnitType, a, false));
        }

        private string[] GetUnitNames()
        {
            return UnitConverter.A(UnitType, (IUnitFilterHolder)GetOwner().GetEventHub(), UnitConverter.lxo.eTW);
        }

        private bool HasUnits()
        {
            // A unit type of zero means the parameter has no units.
            return (int)UnitType != 0;
        }
        #region Change Listeners

        private void OnReferenceChanged(ChangeKind a)
        {
            // Self-assignment: the text is unchanged, so this recompiles against the changed
            // reference without calling the model update.
            ExpressionTextValue = ExpressionTextValue;
        }

        private void OnReferenceKindChanged(ReferenceKind a)
        {
            ExpressionTextValue = ExpressionTextValue;
        }

        #endregion

        private bool ReadExpressionElement(XmlReader pReader)
        {
            return XmlHelper.A(pReader, (value) => SetExpressionFromXml(value));
        }
        private void SetExpressionFromXml(string value)
        {
            // Goes through the setter so loaded text is compiled and the owner is notified.
            ExpressionTextValue = value;
        }
    }
}
