/*
 * Reads and writes indexed numeric parameters of the converted Value through the helper from
 * GetHelper, which turns Value into an ExpressionValue for each index and builds a new INSTANCE
 * when one changes. SetParameter notifies subscribers only after a real change, while
 * SetParameterWithoutRunSpaceNotifications runs the same assignment without notifying.
 */
using App.Elements;
using App.Expressions3;
using App.Model;
using App.Properties;
using App.Tables;
using Engine;

namespace App.Expressions2
{
	internal abstract class ParameterElementBase<INSTANCE, RUNSPACE> : ExpressionResultConverter<INSTANCE, RUNSPACE> where RUNSPACE : IValueComparer<INSTANCE>, new()
	{
		public ParameterElementBase(StateValueProperty model, ElementRunSpace elementSchema) : base(model, elementSchema)
		{
		}

		protected virtual bool InitializeParameters
		{
			get { return true; }
		}

		/// <summary>
		/// Returns false without writing when the element state marks the parameter read-only or
		/// when the number is unchanged, so assigning 2.0 over 2.0 sends no notification.
		/// </summary>
		protected virtual bool AssignParameterCore(int index, double unit)
		{
			if (GetElementState() != null && ((ParameterListPropertyDefinitionBase) GetElementState().Element).ParameterIsReadOnly(index))
			{
				return false;
			}

			if (GetParameter(index).GetNumber() != unit)
			{
				INSTANCE instance = GetHelper().FromExpressionResult(Value, (ExpressionValue) unit, index, this);
				Value = instance;
				return true;
			}
			return false;
		}

		private void AssignParameter(int index, double unit)
		{
			if (AssignParameterCore(index, unit))
			{
				NotifySubscribers(StateRunSpace.ChangeKind.None, index);
			}
		}

		public override ExpressionValue GetParameter(int index)
		{
			return GetHelper().ToExpressionResult(Value, index, this);
		}

		public override void SetParameter(int index, ExpressionValue unit)
		{
			AssignParameter(index, unit.GetNumber());
		}

		public override void SetParameterWithoutRunSpaceNotifications(int index, ExpressionValue unit)
		{
			AssignParameterCore(index, (double) unit);
		}

		public override string FormattedParameterValue(IUnitContext view, int index)
		{
			return GetHelper().FormattedValue(view, Value, index, this);
		}
	}
}
