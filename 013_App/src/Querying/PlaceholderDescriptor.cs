/*
 * A read-only string column that holds no data: GetValue always returns null. Because its
 * component type is object, it can stand beside real columns in any list, showing only its display
 * name.
 */
using System.ComponentModel;
using BrideLin.DTO;

namespace Querying
{
	internal class PlaceholderDescriptor : PropertyDescriptor
	{
		private readonly string displayName;
		public PlaceholderDescriptor(string aa, string ab) : base(aa, null)
		{
			this.displayName = ab;
		}
		private string GetDisplayName() => this.displayName;
		public override string DisplayName => this.GetDisplayName();
		public override System.Type ComponentType => typeof(object);
		public override bool IsReadOnly => true;
		public override System.Type PropertyType => typeof(string);
		public override object GetValue(object aa) => null;
		public override bool CanResetValue(object aa) => false;
		public override void ResetValue(object aa) { }
		public override void SetValue(object aa, object ab) { }
		public override bool ShouldSerializeValue(object aa) => false;
	}
}
