/*
 * Holds one numeric value per parameter of a parameter-list definition and shows those values in a
 * property grid. The constructor seeds the array from the definition's numericValues. AddGridItems
 * then adds a read-only summary row, plus one row for each parameter that
 * ShowShouldParameterInGridItemProperties admits. Each of those rows is bound to a
 * ParameterValueProperty that reads through GetParameterValue and writes through
 * AssignParameterInitialValue.
 */
using AgentStatistics;
using System.Collections.Generic;
using AddInContexts;
using App.Expressions3;
using App.Model;
using PropertyGrid;
using ValueProviders;

namespace App.Properties
{
	internal class ParameterGridItem : StateValueProperty
	{
		public double[] ParameterValues;

		public ParameterGridItem(ParameterListPropertyDefinitionBase definition, StateValueList context) : base(definition, context)
		{
			// The array is sized by Parameters, and entries past numericValues.Count keep the
			// default 0.
			ParameterValues = new double[definition.Parameters.Length];
			for (var parameterIndex = 0; parameterIndex < definition.numericValues.Count; ++parameterIndex)
			{
				ParameterValues[parameterIndex] = definition.numericValues[parameterIndex];
			}
		}

		/// <summary>
		/// Stores the value first, then reports whether it differed. Only a real change notifies
		/// the owner's trace object, and a missing owner or trace object makes the null-conditional
		/// call do nothing.
		/// </summary>
		public virtual bool AssignParameterInitialValue(int parameterIndex, double parameterValue)
		{
			var oldValue = ParameterValues[parameterIndex];
			ParameterValues[parameterIndex] = parameterValue;
			bool parameterChanged = parameterValue != oldValue;
			if (parameterChanged)
			{
				Owner?.TraceObject?.NotifyStateInstanceValueChanged();
				return true;
			}
			return false;
		}

		public double GetParameterValue(int parameterIndex)
		{
			return ParameterValues[parameterIndex];
		}

		/// <summary>
		/// Joins name = value pairs with commas and formats each value with up to three decimals,
		/// so the values 2 and 0.33333 show as A = 2, B = 0.333.
		/// </summary>
		protected virtual string SummaryValue
		{
			get
			{
				var parameterValuesSummary = new List<string>();
				for (int index = 0; index < Element.Parameters.Length; ++index)
				{
					parameterValuesSummary.Add($"{Element.Parameters[index].Name} = {ParameterValues[index]:0.###}");
				}
				return string.Join(", ", parameterValuesSummary.ToArray());
			}
		}

		protected virtual bool ShowShouldParameterInGridItemProperties(int index)
		{
			bool parameterReadonly = (Element as ParameterListPropertyDefinitionBase).ParameterIsReadOnly(index);
			return !parameterReadonly;
		}

		public GridItemList AddGridItems(GridItemList list)
		{
			PropertyGridItem parametersCategory = list.AddCategory(ResourceStrings.ParametersCategoryName());
			// The summary row's getter re-reads SummaryValue and its setter discards input, and
			// the row is then made read-only.
			PropertyGridItem categoryItem = new PropertyGridItem(Element.Name, parametersCategory, SummaryValue, SummaryValue, Dorvetec.PropertyGridFeel.none, Element.Description, new GridPropertyBase<string>(() => SummaryValue, (value) => { }, null, null, null, null, null, null, null));
			categoryItem.SetReadOnly(true);
			list.Add(categoryItem);
			var parameterList = (ParameterListPropertyDefinitionBase) Element;
			for (var parameterIndex = 0; parameterIndex < parameterList.Parameters.Length; ++parameterIndex)
			{
				if (ShowShouldParameterInGridItemProperties(parameterIndex))
				{
					var name = parameterList.Parameters[parameterIndex].Name;
					var value = ParameterValues[parameterIndex];
					var item = new PropertyGridItem(name, categoryItem, value, value, Dorvetec.PropertyGridFeel.none, null, new ParameterValueProperty(this, parameterIndex));
					list.Add(item);
					item.SetReadOnly(parameterList.ParameterIsReadOnly(parameterIndex));
				}
			}

			return list;
		}

		/// <summary>
		/// Binds one grid row to one parameter slot, so an edit in the grid goes straight into the
		/// owner's ParameterValues array.
		/// </summary>
		private class ParameterValueProperty : GridPropertyBase<double>
		{
			private ParameterGridItem _owner;
			private int _parameterIndex;

			public ParameterValueProperty(ParameterGridItem owner, int parameterIndex) : base(null, null, null, null, null, null, null, null, null)
			{
				_owner = owner;
				_parameterIndex = parameterIndex;
			}

			protected override double GetPropertyValue()
			{
				return _owner.GetParameterValue(_parameterIndex);
			}

			protected override void SetPropertyValue(double value)
			{
				_owner.AssignParameterInitialValue(_parameterIndex, value);
			}
		}
	}
}
