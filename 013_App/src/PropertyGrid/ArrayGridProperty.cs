/*
 * Presents one position of a caller's string array, together with the same position of a parallel
 * bool array, as a grid row. Reading, writing and the enabled flag all go straight to that index
 * instead of through the base delegates.
 */
namespace PropertyGrid
{
	internal class ArrayGridProperty : ValueProviders.GridPropertyBase<string>
	{
		/// <summary>
		/// The base default getter and setter are never reached, because the overrides below use
		/// the arrays directly. The arrays are held by reference, so edits show up in the caller's
		/// arrays.
		/// </summary>
		internal ArrayGridProperty(string[] array, bool[] enabled, int index) : base(ValueProviders.GridPropertyBase<string>.DefaultGetter, ValueProviders.GridPropertyBase<string>.DefaultSetter, null, null, null, null, null, null, null)
		{
			this.values = array;
			this.enabledFlags = enabled;
			this.index = index;
		}

		protected override string GetPropertyValue()
		{
			return this.values[this.index];
		}

		protected override void SetPropertyValue(string value)
		{
			this.values[this.index] = value;
		}

		protected override void SetEnabledValue(bool enabled)
		{
			this.enabledFlags[this.index] = enabled;
		}

		public override bool IsEnabled()
		{
			return this.enabledFlags[this.index];
		}

		private readonly string[] values;
		private readonly bool[] enabledFlags;
		private readonly int index;
	}
}
