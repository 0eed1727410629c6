/*
 * Tests whether the element reference on top of the value stack has the same definition as the
 * element held in a given object reference property. It replaces that reference with 1.0 or 0.0,
 * so the stack effect is zero. The property is read from the property group of the run space's
 * definition, evaluated against ParentObjectRunSpace2 when that is set and against the run space
 * itself otherwise.
 */
#region 	using directives

using Dorvetec;

using Dorvetec.DorvetecEnums;

using System;

#endregion

using App.ModelHelper;

using App.Facility;

using Engine;

using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;

using App.Model;

using App.Elements;

using AutoCompleteProviders;

using App.Bindings;

namespace App.Expressions
{
	#region PropertyReferenceExpression

	class PropertyReferenceExpression : ExpressionNode
	{
		#region Fields & Constructors
		readonly ObjectReferenceProperty property;


		public PropertyReferenceExpression(ObjectReferenceProperty argument, int flags)
		{
			SetPrecedence(10 * flags + 9);
			SetStackEffect(0);
			this.property = argument;
		}

		#endregion

		#region Overrides

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			var top = indx - 1;
			var runSpace = valueStack[top].GetElement();
			var isSame = false;

			// Unless there is both a referenced element and an object run space, the property is
			// not read and the slot becomes 0.0.
			if (runSpace != null && objectRunSpace != null)
				{
					ExpressionValue propertyValue = (ExpressionValue) objectRunSpace.Definition.propertyGroup[property.dup].A(referenceLocation, objectRunSpace.ParentObjectRunSpace2 ?? objectRunSpace, elementRunSpace, callerRunSpace, noEvalForSRC, -1);
					// A property value of any other result type counts as no match.
					if (propertyValue.ResultType == ExpressionResultType.ElementReference)
					{
						isSame = (runSpace.Definition == propertyValue.GetElement()?.Definition);
					}
				}
				valueStack[top] = (isSame) ? 1.0 : 0.0;

			return Handle.Zero;
		}

		public override bool MakesPropertyReference(PropertyDefinition definition)
		{
			// Reports a reference only for the exact property this node was built with.
			return definition == property;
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
			var text = string.Format("{0}.{1}", PropertyNames.IsName, property.Name);
			return text;
		}

		#endregion
	}
	#endregion
}
