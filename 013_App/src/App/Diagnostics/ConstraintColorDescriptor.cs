/*
 * Gives a read-only, hidden property named after another property plus "Color" that works out a
 * background color pair for a constraint cell in a scenario grid. The colors depend on where the
 * scenario's result for the constraint falls against its bounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using AddInRegistry;
using App.Experimentation;
using App.Model;

namespace App.Diagnostics
{
	class ConstraintColorDescriptor : PropertyDescriptor
	{
		private ExperimentConstraint constraint;

		internal ConstraintColorDescriptor(string propertyName, ExperimentConstraint owner)
			: base(propertyName + "Color", (Attribute[])null)
		{
			constraint = owner;
		}

		/// <summary>
		/// Not browsable, so the color property does not show up as a grid column itself.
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

		/// <summary>
		/// The default is the light primary color with no secondary color; a result below the lower
		/// bound turns the primary color Tomato and moves the default into the secondary color, and
		/// one above the upper bound sets only the secondary color to Tomato. A non-scenario
		/// component, or no result, keeps the default.
		/// </summary>
		public override object GetValue(object component)
		{
			Color primaryColor = Color.FromArgb(255, 200, 192, 216);
			Color secondaryColor = Color.Empty;
			ExperimentScenario scenario = component as ExperimentScenario;
			if (scenario != null)
			{
				ConstraintValue result = scenario.GetConstraintResult(constraint.Name);
				if (result != null)
				{
					if (result.IsBelowLowerBound())
					{
						secondaryColor = primaryColor;
						primaryColor = Color.Tomato;
					}
					else if (result.IsAboveUpperBound())
					{
						secondaryColor = Color.Tomato;
					}
				}
			}
			return new global::Dorvetec.Containers.DynamicDisplayBackgroundColorInfo(primaryColor, secondaryColor);
		}

		public override Type PropertyType
		{
			get
			{
				return typeof(global::Dorvetec.Containers.DynamicDisplayBackgroundColorInfo);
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

		/// <summary>
		/// Left empty, because the property is read-only.
		/// </summary>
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
