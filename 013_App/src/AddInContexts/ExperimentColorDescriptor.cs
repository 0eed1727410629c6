/*
 * Exposes a hidden, read-only Color property, named from the given name plus a Color suffix, whose
 * value is LightCyan for any component. Setting and resetting do nothing, and the value is never
 * serialized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using App.Model;

namespace AddInContexts
{
	internal class ExperimentColorDescriptor : PropertyDescriptor
	{
		internal ExperimentColorDescriptor(string name) : base(name + "Color", null)
		{
		}

		/// <summary>
		/// The getter ignores any assigned attributes and returns a new array holding only
		/// BrowsableAttribute(false), so the property stays hidden.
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
			return Color.LightCyan;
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
