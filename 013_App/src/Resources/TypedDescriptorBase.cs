using System;
using System.ComponentModel;

namespace Resources
{
	/// <summary>
	/// A grid column over components of one type whose cells hold values of one type. The column is
	/// read-only unless a derived column says otherwise; it has no default to reset to and nothing
	/// to serialize. Derived columns read and write the cell in GetValue, SetValue and ResetValue.
	/// </summary>
	internal abstract class TypedDescriptorBase<TComponent, TValue> : PropertyDescriptor
	{
		protected TypedDescriptorBase(string name, Attribute[] attributes)
			: base(name, attributes)
		{
		}

		public override Type ComponentType => typeof(TComponent);

		public override Type PropertyType => typeof(TValue);

		public override bool IsReadOnly => true;

		public override bool CanResetValue(object component) => false;

		public override bool ShouldSerializeValue(object component) => false;
	}
}
