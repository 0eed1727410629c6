/*
 * Exposes one editable string property on an ExperimentScenario for each DataImporter, reading and
 * writing that scenario's add-in configuration value for the importer. The property name is the
 * display name, or the importer name when none is given, plus a fixed suffix. The property sits
 * under a category and uses a special editor.
 */
using System;
using System.ComponentModel;
using App.Experimentation;
using App.Expressions2;
using App.Properties;
using Resources;

namespace AddInContexts
{
	internal class ExperimentImporterBinding : TypedDescriptorBase<ExperimentScenario, string>
	{
		public override bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Example: an importer named Orders with no display name gives the name
		/// Orders_ExperimentImporterConfiguration and the display name Orders.
		/// </summary>
		public ExperimentImporterBinding(DataImporter importer, string displayName = null) : base(((displayName != null) ? displayName : importer.Name) + "_ExperimentImporterConfiguration", new Attribute[]
		{
			new Dorvetec.Containers.SpecialEditorAttribute(VisitStage.Member0),
			new DisplayNameAttribute((displayName != null) ? displayName : importer.Name),
			new CategoryAttribute("Importer Configurations")
		})
		{
			this.importer = importer;
		}

		public override object GetValue(object component)
		{
			ExperimentScenario scenario = component as ExperimentScenario;
			if (scenario == null)
			{
				return null;
			}
			return scenario.GetAddInConfigurationValue(this.importer);
		}

		public override void SetValue(object component, object value)
		{
			ExperimentScenario scenario = component as ExperimentScenario;
			if (scenario != null)
			{
				// A null value is passed on as null rather than as text, and components that are
				// not scenarios are ignored.
				scenario.SetAddInConfigurationValue(this.importer, (value != null) ? value.ToString() : null, ExperimentScenario.ValueSetMode.Overwrite);
			}
		}

		// No default to reset to (CanResetValue is false).
		public override void ResetValue(object component)
		{
		}

		private readonly DataImporter importer;
	}
}
