using System.ComponentModel;
using App.Model;
using App.Properties;

namespace App.Inventory
{
	internal class ExperimentControlDescriptor : ExperimentDescriptorBase
	{
		private readonly PropertyDefinition source;

		protected ExperimentControlDescriptor(PropertyDefinition definition) : base(definition, definition.Name + "_ExperimentControl", false, true, false)
		{
			source = definition;
		}

		/// <summary>The property definition the control stands for, as the repeating-definition descriptor gives its own.</summary>
		public PropertyDefinition Source()
		{
			return source;
		}

		public override string Name
		{
			get
			{
				// The base name already carries the suffix, which was added in the constructor.
				return base.Name;
			}
		}

		/// <summary>
		/// Repeating definitions get the descriptor from the Constraints namespace, and all other
		/// definitions get this type.
		/// </summary>
		public static PropertyDescriptor CreateDescriptor(PropertyDefinition definition)
		{
			RepeatingPropertyDefinition repeating = definition as RepeatingPropertyDefinition;
			PropertyDescriptor result;
			if (repeating != null)
			{
				result = new global::Constraints.ExperimentControlDescriptor(repeating);
			}
			else
			{
				result = new ExperimentControlDescriptor(definition);
			}
			return result;
		}
	}
}
