/*
 * Declares the contracts for expressions and the code around them. These are auto-complete
 * providers filtered by AutoCompleteFlags, a disposable writer for text, values and images, error
 * list items and trace listeners, plus indexed accessors, cost centres, shape geometry and license
 * settings. IExpressionNode is the central contract. It evaluates to an ExpressionResult against a
 * run context, run spaces and units, and answers whether it references a given model object. It
 * also reports its static value, text and dynamic references.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ExpressionResult = Engine.ExpressionValue;

namespace PooledBuffers
{
    /// <summary>
    /// Each flag is its own bit, so callers combine them: Tables | Functions is 4 + 8 = 12; there
    /// is no zero member, so an empty set has no name.
    /// </summary>
    [Flags]
    public enum AutoCompleteFlags
    {
        Elements = 1,
        Properties = 2,
        Tables = 4,
        Functions = 8,
        Constants = 16,
        States = 32,
        Lists = 64,
        Transfers = 128,
        Schedules = 256,
        InputParameters = 512,
        Methods = 1024,
        Events = 2048,
        Tokens = 4096
    }

    public interface IAutoCompleteProvider
    {
        /// <summary>
        /// Fills the caller's choices list instead of returning one, so choices from several
        /// providers can be gathered into the same list.
        /// </summary>
        void GetAutoCompleteChoices(List<ae> choices, AutoCompleteFlags flags, App.Processing.FacilityModel facilityModel);

        /// <summary>
        /// Returns another provider for the named item, so lookups can go from one name to the
        /// next.
        /// </summary>
        IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteFlags flags, App.Processing.FacilityModel facilityModel);
    }

    /// <summary>
    /// Text and values each have a write and a read member, while images can only be written.
    /// </summary>
    internal interface IExpressionWriter : IDisposable
    {
        void WriteText(string text);

        string ReadText();

        void WriteValue(object value);

        object ReadValue();

        void WriteImage(Image image);
    }

    internal interface IErrorListItem
    {
        string ErrorListObjectType { get; }

        string ErrorListObjectName { get; }

        string PropertyNamePrefix { get; }
    }

    internal interface ITraceListener
    {
        bool TraceFlag { get; }

        /// <summary>
        /// Each trace and warning method has two overloads, one with a double time parameter and
        /// one without.
        /// </summary>
        void traceMethod(App.Tokens.TokenRunSpace token, Extensibility.ReportKind kind, string message);

        void traceMethod(double time, App.Tokens.TokenRunSpace token, Extensibility.ReportKind kind, string message);

        void runtimeWarningHandler(global::App.Facility.ObjectRunSpace objectRunSpace, Extensibility.Ct warning, global::App.Tokens.TokenRunSpace token, string objectName, string propertyName, string message);

        void runtimeWarningHandler(global::App.Facility.ObjectRunSpace objectRunSpace, Extensibility.Ct warning, double time, global::App.Tokens.TokenRunSpace token, string objectName, string propertyName, string message);

        void runtimeErrorHandler(ReplicationResolution.IObjectRunContext runSpaceContext, global::App.Model.ObjectInstance element, global::App.Model.PropertyInstance attachment, string message, global::App.Elements.ElementRunSpace elementRunSpace);

        /// <summary>
        /// Adds a time to the other overload and names its last run space foreignElementRunSpace
        /// instead of elementRunSpace.
        /// </summary>
        void runtimeErrorHandler(double time, ReplicationResolution.IObjectRunContext runSpaceContext, global::App.Model.ObjectInstance element, global::App.Model.PropertyInstance attachment, string message, global::App.Elements.ElementRunSpace foreignElementRunSpace);
    }

    /// <summary>
    /// Name and value are both strings, reached through getter and setter methods rather than
    /// properties.
    /// </summary>
    public interface IIndexedAccessor
    {
        string GetItemName();

        void SetItemName(string name);

        string GetItemValue();

        void SetItemValue(string value);
    }

    /// <summary>
    /// Members take values 0 to 54 in declaration order, 55 in all.
    /// </summary>
    public enum ExpressionOperator
    {
        Operator0,
        Operator1,
        Operator2,
        Operator3,
        Operator4,
        Operator5,
        Operator6,
        Operator7,
        Operator8,
        Operator9,
        Operator10,
        Operator11,
        Operator12,
        Operator13,
        Operator14,
        Operator15,
        Operator16,
        Operator17,
        Operator18,
        Operator19,
        Operator20,
        Operator21,
        Operator22,
        Operator23,
        Operator24,
        Operator25,
        Operator26,
        Operator27,
        Operator28,
        Operator29,
        Operator30,
        Operator31,
        Operator32,
        Operator33,
        Operator34,
        Operator35,
        Operator36,
        Operator37,
        Operator38,
        Operator39,
        Operator40,
        Operator41,
        Operator42,
        Operator43,
        Operator44,
        Operator45,
        Operator46,
        Operator47,
        Operator48,
        Operator49,
        Operator50,
        Operator51,
        Operator52,
        Operator53,
        Operator54
    }

    internal interface IExpressionEditor
    {
        IExpressionWriter GetEditor();
    }

    /// <summary>
    /// Of its 28 members, 15 are Makes…Reference checks, each asking whether the expression refers
    /// to one given item; the property check has two overloads, by object or by name and type.
    /// </summary>
    internal interface IExpressionNode
    {
        ExpressionResult GetExpressionValue(ReplicationResolution.IObjectRunContext runContext, global::App.Facility.ObjectRunSpace objectRunSpace, global::App.Elements.ElementRunSpace elementRunSpace, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, Grids.mM unitConversions, bool strict, ExpressionBindings.IExpressionErrorReporter errorReporter);

        /// <summary>
        /// Takes the same parameters as GetExpressionValue plus foreignElementRunSpace, a second
        /// element run space next to elementRunSpace.
        /// </summary>
        ExpressionResult GetForeignExpressionValue(ReplicationResolution.IObjectRunContext runContext, global::App.Facility.ObjectRunSpace objectRunSpace, global::App.Elements.ElementRunSpace elementRunSpace, global::App.Elements.ElementRunSpace foreignElementRunSpace, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, Grids.mM unitConversions, bool strict, ExpressionBindings.IExpressionErrorReporter errorReporter);

        string ToStringWithHighlightedInstructions(ModelAddIns.Kq instructionsToHighlight);

        bool MakesElementReference(Q.ElementBase element);

        bool MakesPropertyReference(Outflow.BaseProperty property);

        bool MakesPropertyReference(string propertyName, Type propertyType);

        bool MakesStateReference(o.EnabledPropertyDefinition state);

        bool MakesListReference(ParameterGrid.qn list);

        bool MakesTableReference(Rules.RO table);

        bool MakesLookupTableReference(Grids.ma lookupTable);

        bool MakesChangeoverMatrixReference(App.Providers.nO changeoverMatrix);

        bool MakesTokenDefinitionReference(U.TokenReferenceType tokenDefinition);

        bool MakesObjectDefinitionReference(App.Processing.FacilityModel objectDefinition);

        bool MakesExpressionFunctionReference(App.Providers.nX expressionFunction);

        bool MakesInputParameterReference(Outflow.OE inputParameter);

        bool MakesElementFunctionReference(string functionName);

        bool MakesTransferPointReference(ParameterGrid.qD transferPoint);

        bool MakesScheduleReference(Grids.mf schedule);

        bool RequiresRunSpaceToEvaluate();

        bool NeedsFixups { get; }

        void CollectReferencedObjects(Notifications.IObjectReferenceListener listener);

        double StaticValue { get; }

        string ExpressionText { get; }

        Rules.RO ReferencedTableObject { get; }

        aP EndingScope { get; }

        bool HasDynamicReferences { get; }

        /// <summary>
        /// T is constrained to Outflow.BaseProperty, so the caller picks the property type to test
        /// for; the table variant also takes the table to check against.
        /// </summary>
        bool IsSimpleParentPropertyReference<T>() where T : Outflow.BaseProperty;

        bool IsSimpleTablePropertyReference<T>(Rules.RO table) where T : Outflow.BaseProperty;
    }

    /// <summary>
    /// Fourteen members with values 0 to 13 in declaration order.
    /// </summary>
    public enum ExitKind
    {
        Exit0,
        Exit1,
        Exit2,
        Exit3,
        Exit4,
        Exit5,
        Exit6,
        Exit7,
        Exit8,
        Exit9,
        Exit10,
        Exit11,
        Exit12,
        Exit13
    }

    /// <summary>
    /// ExitsIntoSource lists further ISourceLink items, so a link refers to others of its own kind.
    /// </summary>
    internal interface ISourceLink
    {
        bool IsAlternateExit { get; }

        bool HasSource { get; }

        int SourceIncomingCount { get; }

        bool SourceIsBegin { get; }

        bool LoopsToSource { get; }

        IList<ISourceLink> ExitsIntoSource { get; }

        object ActualObject { get; }
    }

    /// <summary>
    /// ParentCostCenter is typed to this same interface, so cost centres can be followed upward
    /// from one to its parent.
    /// </summary>
    public interface ICostCenter
    {
        App.EnumCache.Hs Cost { get; }

        ICostCenter ParentCostCenter { get; }

        void UpdateCostStateAndRate(double cost, double rate);

        double GetEffectiveCostRate();
    }

    /// <summary>
    /// AreaForHeight and HeightForArea convert in opposite directions between height and area.
    /// </summary>
    public interface IShapeGeometry
    {
        double AreaForHeight(double height);

        double HeightForArea(double area);

        PointF[] ShapeApproximationForHeight(double height);
    }

    /// <summary>
    /// Each constant is the character its name spells out; the set mixes punctuation with the
    /// letters R, V, U, S, E, A and Q.
    /// </summary>
    internal static class SymbolCharacters
    {
        public const char Exclamation = '!';
        public const char At = '@';
        public const char EqualsSign = '=';
        public const char OpenBracket = '[';
        public const char Hash = '#';
        public const char Minus = '-';
        public const char Dollar = '$';
        public const char Percent = '%';
        public const char Ampersand = '&';
        public const char OpenParenthesis = '(';
        public const char Tilde = '~';
        public const char Asterisk = '*';
        public const char Semicolon = ';';
        public const char LetterR = 'R';
        public const char Underscore = '_';
        public const char Caret = '^';
        public const char LessThan = '<';
        public const char GreaterThan = '>';
        public const char CloseBracket = ']';
        public const char LetterV = 'V';
        public const char Question = '?';
        public const char LetterU = 'U';
        public const char LetterS = 'S';
        public const char LetterE = 'E';
        public const char LetterA = 'A';
        public const char LetterQ = 'Q';
        public const char Colon = ':';
    }

    /// <summary>
    /// Both members only set values, so nothing can be read back through this interface.
    /// </summary>
    internal interface ILicenseSettings
    {
        void SetLicenseBaseDirectory(string directory);

        void SetThrowIOExceptions(bool throwIOExceptions);
    }
}
