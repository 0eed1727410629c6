/*
 * Shows an ObjectInstance's ParentName in a column titled "Step Type", giving null for any other
 * object; SetValue and ResetValue ignore their arguments.
 */
using System;
using App.Model;
using Resources;

namespace App.Bindings
{
	internal class StepTypeDescriptor : TypedDescriptorBase<ObjectInstance, string>
	{
		public StepTypeDescriptor(Attribute[] aa = null)
			: base("Step Type", aa)
		{
		}

		public override object GetValue(object aa)
		{
			if (aa is ObjectInstance yD)
			{
				return yD.ParentName;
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
