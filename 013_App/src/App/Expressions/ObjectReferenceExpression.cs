/*
 * Tests whether the element reference on top of the value stack matches a stored element
 * definition, replacing it with 1.0 or 0.0 from DefinitionMatcher.A, so the stack effect is zero.
 * Reference collection applies only when the definition is a FacilityModel. The infix name comes
 * from the definition lookup for a FacilityModel and from ExpressionIdentifier otherwise.
 */
#region 	using directives

using Dorvetec.DorvetecEnums;

using System;

#endregion

using App.ModelHelper;

using Engine;

using App.Facility;

using App.Elements;

using AgentStatistics;

using App.Bindings;

using AutoCompleteProviders;

using PropertyGrid;

namespace App.Expressions
{
	#region ObjectReferenceExpression

	class ObjectReferenceExpression : ExpressionNode
	{
		#region Fields & Constructors

		readonly ElementDefinitionBase elementDefinition;
		/// <summary>
		/// Consulted only while formatting the infix text, to name FacilityModel definitions.
		/// </summary>
		private readonly IDefinitionLookup definitionLookup;

		public ObjectReferenceExpression(ElementDefinitionBase element, int flags, IDefinitionLookup context)
		{
			SetPrecedence(10 * flags + 9);
			SetStackEffect(0);
			this.elementDefinition = element;
			this.definitionLookup = context;
		}

		#endregion

		#region Overrides

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			var top = indx - 1;
			var runSpace = valueStack[top].GetElement();
			string message = null;

			// The message filled in by the matcher is not used here; only the boolean result
			// reaches the stack.
			var matches = DefinitionMatcher.A(runSpace, this.elementDefinition, false, ref message);

			valueStack[top] = (matches) ? 1.0 : 0.0;

			return Handle.Zero;
		}

		public override bool MakesObjectDefinitionReference(FacilityModel def)
		{
			// Reference equality with the stored definition.
			return elementDefinition == def;
		}

		public override void CollectReferencedObjects(IReferenceCollector collector)
		{
			var o = elementDefinition as FacilityModel;

			// Definitions that are not a FacilityModel are not reported to the collector.
			if (!(o is null))
			{
				collector.ObjectReferenced(o);
			}
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override string ToInfixString(Func<string> popFunc, ExpressionNode myInstruction)
		{
			return this.JoinQualifiedName(popFunc, this.FormatReference);
		}
		private string FormatReference()
		{
			var prefix = PropertyNames.IsName;

			var definition = elementDefinition as FacilityModel;

			var elementName = definition is not null ? this.definitionLookup.GetReferenceNameForDefinition(definition) : elementDefinition.ExpressionIdentifier;

			var text = string.Format("{0}.{1}", prefix, elementName);

			return text;
		}
		#endregion
	}
	#endregion
}
