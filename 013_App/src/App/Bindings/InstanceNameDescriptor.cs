/*
 * Shows an ObjectInstance's InstanceName in a column titled "Instance Name", giving null for any
 * other object; SetValue and ResetValue ignore their arguments.
 */
using System;
using App.Model;
using Resources;

namespace App.Bindings
{
	internal class InstanceNameDescriptor : TypedDescriptorBase<ObjectInstance, string>
	{
		public InstanceNameDescriptor(Attribute[] aa = null)
			: base("Instance Name", aa)
		{
		}

		public override object GetValue(object aa)
		{
			if (aa is ObjectInstance yD)
			{
				return yD.InstanceName;
			}
			return null;
		}

		public override void SetValue(object aa, object ab)
		{
		}

		public override void ResetValue(object aa)
		{
		}
	}
}
