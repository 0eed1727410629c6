namespace AutoCompleteUi
{
	/// <summary>
	/// A window's handle as native structures hold it: one pointer-sized value, built from a
	/// control's Handle by an explicit cast.
	/// </summary>
	[global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
	internal readonly struct WindowHandle
	{
		internal readonly nint Value;

		internal WindowHandle(nint value)
		{
			Value = value;
		}

		public static explicit operator WindowHandle(nint value)
		{
			return new WindowHandle(value);
		}
	}
}
