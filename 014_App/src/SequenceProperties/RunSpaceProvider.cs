/*
 * Builds a state runspace for an element runspace, choosing one of two concrete kinds by whether
 * this factory reports dependencies; the constructor passes context and options unchanged to the
 * base factory.
 */
using ModelItem = App.Tables.StateRunSpaceFactory;
using HostContext2 = App.Tables.StringStateDefinition;
using HostOptions = App.Model.StateValueList;
using ActiveRunSpace = App.Expressions3.StringArrayValue;
using StringStateVariable = App.Expressions3.StringTableValue;
using Numeric;
using Statistics;
using EvaluationResult = App.Elements.ElementRunSpace;
using ModelValue = App.Model.StateRunSpace;

namespace SequenceProperties
{
	internal class RunSpaceProvider : ModelItem
	{
		public RunSpaceProvider(HostContext2 context, HostOptions options) : base(context, options)
		{
		}

		public override ModelValue CreateStateRunSpace(EvaluationResult evaluationResult)
		{
			// Both results get this factory and the same evaluation result; only the type differs.
			if (this.HasDependencies())
			{
				return new ActiveRunSpace(this, evaluationResult);
			}
			return new StringStateVariable(this, evaluationResult);
		}
	}
}
