/*
 * Exposes one editable string property on an ExperimentScenario for each Table2. The property
 * reads and writes the scenario's table binding value for that table, sits under a Table Bindings
 * category and uses a special editor.
 */
using System;
using System.ComponentModel;
using App.Experimentation;
using App.Expressions2;
using App.Tables;
using Resources;

namespace AddInContexts
{
	internal class ExperimentTableBinding : TypedDescriptorBase<ExperimentScenario, string>
	{
		public override bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// With the display name Input, the property is named Input_ExperimentTableBinding,
		/// whatever the table's own name is.
		/// </summary>
		public ExperimentTableBinding(Table2 table, string displayName = null) : base(((displayName != null) ? displayName : table.Name) + "_ExperimentTableBinding", new Attribute[]
		{
			new Dorvetec.Containers.SpecialEditorAttribute(VisitStage.Member0),
			new DisplayNameAttribute((displayName != null) ? displayName : table.Name),
			new CategoryAttribute("Table Bindings")
		})
		{
			this.table = table;
		}

		public override object GetValue(object component)
		{
			ExperimentScenario scenario = component as ExperimentScenario;
			if (scenario == null)
			{
				// Components that are not scenarios read as null, and writes to them are dropped.
				return null;
			}
			return scenario.GetTableBindingValue(this.table);
		}

		public override void SetValue(object component, object value)
		{
			ExperimentScenario scenario = component as ExperimentScenario;
			if (scenario != null)
			{
				scenario.SetTableBindingValue(this.table, (value != null) ? value.ToString() : null, ExperimentScenario.ValueSetMode.Overwrite);
			}
		}

		// No default to reset to (CanResetValue is false).
		public override void ResetValue(object component)
		{
		}

		private readonly Table2 table;
	}
}
