namespace App.ResourceLogs
{
	/// <summary>
	/// An editor or view that holds the one object it was opened for.
	/// </summary>
	internal interface IObjectHolder<T>
	{
		T Object { get; }
	}
}
