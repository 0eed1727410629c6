/*
 * Tests whether the element reference on top of the value stack points at one specific element,
 * replacing that reference with 1.0 on a match and 0.0 otherwise. It consumes and replaces a
 * single slot, so its stack effect is zero. Its infix text joins the qualified name with IsName
 * and the element's instance name.
 */
#region 	using directives

using Dorvetec.DorvetecEnums;

using System;

#endregion

using App.ModelHelper;

using App.Facility;

using Engine;

using App.Elements;

using AutoCompleteProviders;

using App.Bindings;

namespace App.Expressions
{
	#region ElementReferenceExpression2

	class ElementReferenceExpression2 : ExpressionNode
	{
		#region Fields & Constructors

		readonly Element element;


		public ElementReferenceExpression2(Element obj, int flags)
		{
			SetPrecedence(10 * flags + 9);
			SetStackEffect(0);
			this.element = obj;
		}

		#endregion

		#region Overrides

		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			var top = indx - 1;
			var runSpace = valueStack[top].GetElement();
			bool isSame = false;

		    // A null reference counts as no match, so the slot becomes 0.0.
		    if (runSpace != null)
			{
				isSame = (runSpace.Definition == element);
			}

			valueStack[top] = (isSame) ? 1.0 : 0.0;

			return Handle.Zero;
		}

		public override bool MakesElementReference(Element obj)
		{
			// Compares by reference against the stored element only.
			return obj == this.element;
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
			var text = string.Format("{0}.{1}", PropertyNames.IsName, element.InstanceName);
			return text;
		}
		#endregion
	}
	#endregion
}
