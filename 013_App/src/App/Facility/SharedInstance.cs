namespace App.Facility
{
	/// <summary>
	/// Holds one shared instance of T, made when the type is first used and handed to every caller.
	/// </summary>
	internal static class SharedInstance<T> where T : new()
	{
		private static readonly T instance = new T();

		public static T Get()
		{
			return instance;
		}
	}
}
