/*
 * Defines the "Find" step type. It has two exits: the default exit renamed "Found" and an extra
 * "NotFound" exit. Its properties describe an index variable with start and end expressions, a
 * repeating group of further index variables built from the same three fields, a search type and a
 * search expression. CreateInstance returns a FindBehavior, so the search itself runs there.
 */
using AddInContexts;
using AgentStatistics;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
	[global::Dorvetec.Containers.StepCategory("Common Steps")]
	class FindStep : TypedStep<FindStep>
	{
		/// <summary>
		/// The tuple passed to base adds the "NotFound" exit with its display name and description.
		/// </summary>
		public FindStep(ModelContext context) : base("Find", context, ("NotFound", ResourceStrings.pq(), ResourceStrings.pQ()))
		{
			n(ResourceStrings.aLt());

			// Default Output
			ExitPointItem().Name = "Found";
			ExitPointItem().DisplayName = ResourceStrings.pn();
			ExitPointItem().Description = ResourceStrings.pN();

			// Add PropertyDefs
			StateReferenceProperty indexVariableName = new StateReferenceProperty("IndexVariableName");
			indexVariableName.DisplayName = ResourceStrings.po();
			indexVariableName.Description = ResourceStrings.pO();
			indexVariableName.CategoryName = ResourceStrings.cs();
			indexVariableName.SetReferenceType(StateReferenceType.DiscreteState);
			indexVariableName.DefaultString = string.Empty;
			indexVariableName.RequiredValue = false;
			indexVariableName.SetIsAssignable(true);

			ExpressionPropertyDefinition startingIndex = new ExpressionPropertyDefinition("StartingIndex");
			startingIndex.DisplayName = ResourceStrings.pt();
			startingIndex.Description = ResourceStrings.pT();
			startingIndex.CategoryName = ResourceStrings.cs();
			// Defaults are expression strings, so the default range runs from "1" to "2" and is
			// evaluated at run time.
			startingIndex.DefaultString = "1";
			startingIndex.RequiredValue = false;

			ExpressionPropertyDefinition endingIndex = new ExpressionPropertyDefinition("EndingIndex");
			endingIndex.DisplayName = ResourceStrings.pm();
			endingIndex.Description = ResourceStrings.pM();
			endingIndex.CategoryName = ResourceStrings.cs();
			endingIndex.DefaultString = "2";
			endingIndex.RequiredValue = false;

			// Each row of this repeating group holds another index variable with its own start and
			// end, using the same display texts as the single-index fields.
			RepeatingPropertyDefinition indexVariables = new RepeatingPropertyDefinition("IndexVariables", this);
			indexVariables.DisplayName = ResourceStrings.pp();
			indexVariables.Description = ResourceStrings.pP();
			indexVariables.CategoryName = ResourceStrings.cs();
			indexVariables.RequiredValue = false;

			StateReferenceProperty rowIndexVariableName = new StateReferenceProperty("IndexVariablesIndexVariableName");
			rowIndexVariableName.DisplayName = ResourceStrings.po();
			rowIndexVariableName.Description = ResourceStrings.pO();
			rowIndexVariableName.CategoryName = ResourceStrings.cs();
			rowIndexVariableName.SetReferenceType(StateReferenceType.DiscreteState);
			rowIndexVariableName.DefaultString = string.Empty;
			rowIndexVariableName.RequiredValue = false;
			rowIndexVariableName.SetIsAssignable(true);

			ExpressionPropertyDefinition rowStartingIndex = new ExpressionPropertyDefinition("IndexVariablesStartingIndex");
			rowStartingIndex.DisplayName = ResourceStrings.pt();
			rowStartingIndex.Description = ResourceStrings.pT();
			rowStartingIndex.CategoryName = ResourceStrings.cs();
			rowStartingIndex.DefaultString = "1";
			rowStartingIndex.RequiredValue = false;

			ExpressionPropertyDefinition rowEndingIndex = new ExpressionPropertyDefinition("IndexVariablesEndingIndex");
			rowEndingIndex.DisplayName = ResourceStrings.pm();
			rowEndingIndex.Description = ResourceStrings.pM();
			rowEndingIndex.CategoryName = ResourceStrings.cs();
			rowEndingIndex.DefaultString = "2";
			rowEndingIndex.RequiredValue = false;

			// Rows are defined only by these three child definitions, added in this order.
			indexVariables.ChildDefinitions.Add(rowIndexVariableName);
			indexVariables.ChildDefinitions.Add(rowStartingIndex);
			indexVariables.ChildDefinitions.Add(rowEndingIndex);

			EnumPropertyDefinition searchType = new EnumPropertyDefinition("SearchType", typeof(FindSearchType));
			searchType.DisplayName = ResourceStrings.ps();
			searchType.Description = ResourceStrings.pS();
			searchType.CategoryName = ResourceStrings.cs();
			// Condition is the default search type.
			searchType.DefaultString = FindSearchType.Condition.ToString();

			ExpressionPropertyDefinition searchExpression = new ExpressionPropertyDefinition("SearchExpression");
			searchExpression.DisplayName = ResourceStrings.pr();
			searchExpression.Description = ResourceStrings.pR();
			searchExpression.CategoryName = ResourceStrings.cs();
			// The search expression defaults to "0.0".
			searchExpression.DefaultString = "0.0";
			searchExpression.RequiredValue = false;

			// Properties are registered in this order: single index, its range, the repeating
			// group, the search type and the expression.
			Bw().Add(indexVariableName);
			Bw().Add(startingIndex);
			Bw().Add(endingIndex);
			Bw().Add(indexVariables);
			Bw().Add(searchType);
			Bw().Add(searchExpression);
		}


		/// <summary>
		/// Instances of this step are FindBehavior objects, not a FindStep-specific instance class.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new FindBehavior(name, HXo);
		}
	}
}
