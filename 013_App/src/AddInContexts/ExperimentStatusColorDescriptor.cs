/*
 * Exposes a hidden, read-only Color property for experiment scenarios that maps each scenario's
 * state to a display color. Writes and resets do nothing, and the value is never serialized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using App.Experimentation;
using App.Model;
using GalteZa;

namespace AddInContexts
{
	internal class ExperimentStatusColorDescriptor : PropertyDescriptor
	{
		internal ExperimentStatusColorDescriptor(string name) : base(name + "Color", null)
		{
		}

		/// <summary>
		/// Each read returns a new array with only BrowsableAttribute(false), whatever was
		/// assigned.
		/// </summary>
		protected override Attribute[] AttributeArray
		{
			get
			{
				return new Attribute[]
				{
					new BrowsableAttribute(false)
				};
			}
			set
			{
				base.AttributeArray = value;
			}
		}

		public override object GetValue(object component)
		{
			ExperimentScenario scenario = component as ExperimentScenario;
			if (scenario == null)
			{
				return Color.Empty;
			}
			// Errors win over status: a Completed scenario that has errors is still shown Red.
			if (scenario.StatusWrapper.GetHasErrors())
			{
				return Color.Red;
			}
			switch (scenario.StatusWrapper.GetStatus())
			{
			case ExperimentationStatus.Pending:
				return Color.PaleTurquoise;
			case ExperimentationStatus.Running:
				return Color.Yellow;
			case ExperimentationStatus.Completed:
				return Color.Lime;
			case ExperimentationStatus.Failed:
				return Color.DarkRed;
			// Any other status gives Color.Empty, the same as a component that is not a scenario.
			default:
				return Color.Empty;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return typeof(Color);
			}
		}

		public override Type ComponentType
		{
			get
			{
				return typeof(ObjectInstance);
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
