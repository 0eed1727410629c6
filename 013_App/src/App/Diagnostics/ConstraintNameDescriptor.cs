/*
 * Shows a constraint's result as a read-only column of an ExperimentScenario, under the
 * "Constraints" category and titled with the constraint's current name. It points to its
 * background color property by its own Name plus "Color", the same suffix
 * ConstraintColorDescriptor appends to its propertyName.
 */
using System;
using System.ComponentModel;
using AddInRegistry;
using App.Experimentation;

namespace App.Diagnostics
{
	class ConstraintNameDescriptor : PropertyDescriptor
	{
		private readonly ExperimentConstraint constraint;

		/// <summary>
		/// Name is fixed from the constraint's name when the descriptor is built, while DisplayName
		/// below reads the current name each time.
		/// </summary>
		public ConstraintNameDescriptor(ExperimentConstraint owner)
			: base(owner.Name + "_ExperimentConstraint", (Attribute[])null)
		{
			constraint = owner;
		}

		protected override Attribute[] AttributeArray
		{
			get
			{
				return new Attribute[]
				{
					new CategoryAttribute("Constraints"),
					new DisplayNameAttribute(DisplayName),
					new global::Dorvetec.Containers.DynamicDisplayBackgroundColorPropertyAttribute(Name + "Color")
				};
			}
			set
			{
				base.AttributeArray = value;
			}
		}

		public override string DisplayName
		{
			get
			{
				return constraint.Name;
			}
		}

		/// <summary>
		/// Casts the component directly, so any component that is not an ExperimentScenario raises
		/// InvalidCastException.
		/// </summary>
		public override object GetValue(object component)
		{
			return ((ExperimentScenario)component).GetConstraintResult(constraint.Name);
		}

		public override Type ComponentType
		{
			get
			{
				return typeof(ExperimentScenario);
			}
		}

		public override Type PropertyType
		{
			get
			{
				return typeof(ConstraintValue);
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Writing and resetting are rejected, matching IsReadOnly and CanResetValue.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			throw new NotSupportedException();
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override void ResetValue(object component)
		{
			throw new NotSupportedException();
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
