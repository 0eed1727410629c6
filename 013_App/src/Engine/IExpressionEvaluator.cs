/*
 * Defines how an expression is evaluated and inspected. ExpressionKind lists fourteen numbered
 * kinds. IExpressionEvaluator produces values inside run spaces, either directly or through
 * GetForeignExpressionValue against a second element run space. A family of Makes*Reference tests
 * reports whether the expression uses a given model item. Other members give the static value,
 * display text, referenced objects, and whether a run space or fixups are needed.
 */
using System;

using App.Elements;
using App.Facility;
using App.Model;
using App.ModelHelper;
using App.Bindings;
using App.Tokens;
using App.Tables;
using App.Properties;

using AutoCompleteProviders;

using ValueProviders;

using Dorvetec.DorvetecEnums;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace Engine
{
	/// <summary>
	/// These all establish an Expression value extraction strategy.
	/// </summary>
	enum ExpressionKind
	{
		/// <summary>
		/// Fourteen members, Kind0 through Kind13, each equal to the number in its name; zero is
		/// the default.
		/// </summary>
		Kind0 = 0,
		Kind1 = 1,
		Kind2 = 2,
		Kind3 = 3,
		Kind4 = 4,
		Kind5 = 5,
		Kind6 = 6,
		Kind7 = 7,
		Kind8 = 8,
		Kind9 = 9,
		Kind10 = 10,
		Kind11 = 11,
		Kind12 = 12,
		Kind13 = 13
	}

	interface IExpressionEvaluator
	{
		ExpressionValue GetExpressionValue(IRunSpaceContext p0, ObjectRunSpace objectRunSpace, ElementRunSpace p2, UnitType p3, int p4, UnitConversionsSet p5, bool p6, IRuleReporter errorReporter);
		/// <summary>
		/// Same parameters as GetExpressionValue, with an extra ElementRunSpace inserted as the
		/// fourth argument, so each later argument moves one place.
		/// </summary>
		ExpressionValue GetForeignExpressionValue(IRunSpaceContext p0, ObjectRunSpace objectRunSpace, ElementRunSpace p2, ElementRunSpace p3, UnitType p4, int p5, UnitConversionsSet p6, bool p7, IRuleReporter errorReporter);

		string ToStringWithHighlightedInstructions(ExpressionNode instructionsToHighlight);

		/// <summary>
		/// Each Makes*Reference method takes one model item and returns whether this expression
		/// refers to it.
		/// </summary>
		bool MakesElementReference(Element p0);
		bool MakesPropertyReference(PropertyDefinition p0);
		/// <summary>
		/// Identifies the property by name and Type instead of by PropertyDefinition.
		/// </summary>
		bool MakesPropertyReference(string p0, Type p1);
		bool MakesStateReference(StateVariable2 p0);
		bool MakesListReference(ListDefinition p0);
		bool MakesTableReference(Table2 p0);
		bool MakesLookupTableReference(UserFunctionTable p0);
		bool MakesChangeoverMatrixReference(ChangeoverMatrix2 p0);
		bool MakesTokenDefinitionReference(TokenDefinition p0);
		bool MakesObjectDefinitionReference(FacilityModel p0);
		bool MakesExpressionFunctionReference(ExpressionFunctionItem p0);
		bool MakesInputParameterReference(InputParameter2 p0);
		/// <summary>
		/// Element functions are matched by a string name, not by an object.
		/// </summary>
		bool MakesElementFunctionReference(string p0);
		bool MakesTransferPointReference(ExternalNode p0);
		bool MakesScheduleReference(WorkSchedule p0);

		bool RequiresRunSpaceToEvaluate();

		bool NeedsFixups { get; }

		/// <summary>
		/// Reports the referenced objects by passing them to the supplied collector instead of
		/// returning a list.
		/// </summary>
		void CollectReferencedObjects(PropertyGrid.IReferenceCollector p0);

		double StaticValue { get; }
		string DisplayString { get; }
		/// <summary>
		/// The formula's constant text; null unless the formula is a string constant.
		/// </summary>
		string StringValue { get; }
		Table2 DisplayTable { get; }
		EvalCursor EndingScope { get; }
		bool HasDynamicReferences { get; }

		/// <summary>
		/// Generic checks limited to PropertyDefinition subtypes; the table check also takes the
		/// Table2 to test against.
		/// </summary>
		bool IsSimpleParentPropertyReference<A>() where A : PropertyDefinition;
		bool IsSimpleTablePropertyReference<T>(Table2 tableDefinition) where T : PropertyDefinition;
	}
}
