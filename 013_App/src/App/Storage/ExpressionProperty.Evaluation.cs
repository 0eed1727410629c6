using App.Elements;
using App.Facility;
using App.Memory;
using AutoCompleteProviders;
using Dorvetec.DorvetecEnums;
using Engine;

namespace App.Storage
{
    /// <summary>
    /// The rest of ExpressionProperty: the text compiled against the model when the value compiles,
    /// and its value while a model runs.
    /// </summary>
    internal partial class ExpressionProperty : GalteZa.IExpressionPropertyReader
    {
        private IExpressionEvaluator compiledExpression;

        private int integerValue = -1;

        /// <summary>
        /// Stores the units index passed with the expression (the step builders pass it after the
        /// text), as NumericProperty.SetIntegerValue stores its unit code.
        /// </summary>
        public void D(int value)
        {
            integerValue = value;
        }

        /// <summary>
        /// The value in the run spaces an add-in's execution context gives, as the add-in reads it:
        /// a number as a double, text as a string, an element as its run-time data.
        /// </summary>
        public object GetExpressionValue(GalteZa.IExecutionContext context)
        {
            ExecutionContextBase executionContext = (ExecutionContextBase)context;
            ExpressionValue value = F(executionContext.GetModelObject(), executionContext.GetParentObject());
            switch (value.ResultType)
            {
                case Dorvetec.ExpressionResultType.Number:
                    return value.GetNumber();
                case Dorvetec.ExpressionResultType.String:
                    return value.GetString();
                default:
                    return value.GetElement()?.GetElementData();
            }
        }

        /// <summary>The units index D stored, else the definition's default units for the row.</summary>
        public int GetUnitsIndex() => integerValue >= 0 ? integerValue : (GetDefinition() as App.Properties.NumericPropertyDefinition).GetDefaultUnitSubTypeFor(GetRow()?.DefinitionSet);

        /// <summary>The unit type of the value: the one its definition resolves for the row, as NumericProperty gives it.</summary>
        public UnitType GetUnitType() => (GetDefinition() as App.Properties.NumericPropertyDefinition).ResolveUnitType(GetRow());

        /// <summary>
        /// Whether the units index is saved, as NumericProperty saves its unit code: the value has
        /// a unit type and its units are not the definition's default.
        /// </summary>
        private bool ShouldWriteUnits() => integerValue >= 0 && GetUnitType() != UnitType.Unspecified && integerValue != (GetDefinition() as App.Properties.NumericPropertyDefinition).GetDefaultUnitSubTypeFor(GetRow()?.DefinitionSet);

        public override bool ShouldWriteOutToXMLUnder(App.Model.PropertyDefinitionSet definitions, Parsing.XmlWriteContext context) => ShouldWriteUnits() || base.ShouldWriteOutToXMLUnder(definitions, context);

        protected override void WriteAttributesToXML(System.Xml.XmlWriter writer)
        {
            base.WriteAttributesToXML(writer);
            if (ShouldWriteUnits())
                Parsing.XmlHelper.WriteAttribute(writer, App.Properties.NumericProperty.UnitsAttributeName, Csv.UnitConverter.ToName(GetUnitType(), integerValue));
        }

        /// <summary>Reads back the units WriteAttributesToXML saved (units it does not know leave the default).</summary>
        protected override void ReadAttributesFromXML(System.Xml.XmlReader reader)
        {
            base.ReadAttributesFromXML(reader);
            string units = reader.GetAttribute(App.Properties.NumericProperty.UnitsAttributeName);
            if (units != null)
                D(Csv.UnitConverter.FromName(GetUnitType(), units, false));
        }

        /// <summary>
        /// Checks the value and compiles the expression; null when it compiles, else the compiler's
        /// message. An expression that does not compile leaves nothing compiled.
        /// </summary>
        public override string CompileValue()
        {
            compiledExpression = null;
            string error = base.CompileValue();
            if (error != null || string.IsNullOrWhiteSpace(HXJ))
                return error;
            compiledExpression = ExpressionCompiler.Compile(HXJ, HXm, true, true, true, out error);
            return compiledExpression == null ? error : null;
        }

        /// <summary>
        /// The expression's value for the run context and object run space, evaluated for an
        /// element run space and, when given, a foreign one. An empty expression (nothing compiled)
        /// is 0; an evaluation error stops it with an ExpressionException. A number is read in the
        /// property's units and given in base units, as NumericProperty gives its value.
        /// </summary>
        public ExpressionValue Evaluate(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace foreignElement, bool evaluationFlag = false)
        {
            if (compiledExpression == null)
                return 0.0;
            ExpressionValue value = foreignElement == null
                ? compiledExpression.GetExpressionValue(context, objectRunSpace, element, UnitType.Unspecified, 0, null, evaluationFlag, new ThrowingErrorSink())
                : compiledExpression.GetForeignExpressionValue(context, objectRunSpace, element, foreignElement, UnitType.Unspecified, 0, null, evaluationFlag, new ThrowingErrorSink());
            if (value.ResultType != Dorvetec.ExpressionResultType.Number)
                return value;
            return Csv.UnitConverter.ConvertToBase(GetUnitType(), GetUnitsIndex(), (Csv.IUnitFilterSource)(objectRunSpace as ElementRunSpace)?.GetRunSpaceContext().GetUnitConversions(), value.GetNumber());
        }

        public ExpressionValue Evaluate(IRunSpaceContext context, ObjectRunSpace objectRunSpace, bool evaluationFlag = false)
        {
            return Evaluate(context, objectRunSpace, null, null, evaluationFlag);
        }

        /// <summary>
        /// The value as its callers read it: an empty expression (nothing compiled) is AnyValue, 0 as
        /// a number and empty as text, so a value not given (an Add Row step's key) is told apart.
        /// </summary>
        public ExpressionValue F(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => compiledExpression == null ? ExpressionValue.AnyValue : Evaluate(context, objectRunSpace);

        /// <summary>The value while a model runs (what PropertyInstance's readers take): the expression's result.</summary>
        protected override ExpressionValue GetValueCore(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict) => Evaluate(context, objectRunSpace, element, otherElement, strict);

        /// <summary>
        /// The expression's value when it is a constant, known before a run: 0 for an empty
        /// expression, NaN when the value depends on the run.
        /// </summary>
        public double bK()
        {
            return compiledExpression == null ? 0.0 : compiledExpression.StaticValue;
        }

        /// <summary>True when the value depends on the run, not a constant known before it (<see cref="bK"/> is NaN).</summary>
        public bool bL() => compiledExpression != null && double.IsNaN(compiledExpression.StaticValue);

        /// <summary>
        /// 1 when the expression has something compiled to evaluate, 0 when it is empty (an empty
        /// condition limits nothing).
        /// </summary>
        public double GetFlag(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => compiledExpression == null ? 0.0 : 1.0;

        /// <summary>The constant value (<see cref="bK"/>) as a whole number.</summary>
        public int GetIntegerValue() => (int)bK();

        /// <summary>The expression's text as named in run-time error messages (<see cref="bD"/>).</summary>
        public string bd() => bD();

        public ExpressionValue A(IRunSpaceContext context, ObjectRunSpace objectRunSpace, bool evaluationFlag = false) => Evaluate(context, objectRunSpace, evaluationFlag);

        public ExpressionValue A(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace foreignElement) => Evaluate(context, objectRunSpace, element, foreignElement);

        /// <summary>The value with the filter's candidate object as the foreign element (a selection condition tested against a candidate).</summary>
        public ExpressionValue A(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, App.Expressions2.ConstraintFilter filter) => Evaluate(context, objectRunSpace, element, filter.A() as ElementRunSpace);

        public ExpressionValue GetValue(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        public ExpressionValue EvaluateValue(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        public double EvaluateDouble(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        public double EvaluateNumber(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        public double GetNumericValue(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        public double NumberAsDouble(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        public double GetReal(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => Evaluate(context, objectRunSpace);

        /// <summary>True when the expression's value is 0 for the run context and object run space.</summary>
        public bool IsZero(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => (double)Evaluate(context, objectRunSpace) == 0.0;

        public bool a(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => IsZero(context, objectRunSpace);

        public bool IsEmpty(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => IsZero(context, objectRunSpace);
    }
}
