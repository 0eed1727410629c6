namespace Commands
{
	/// <summary>
	/// Exposes whether a command can currently run.
	/// </summary>
	internal interface ICommandState
	{
		bool CanExecute { get; }
	}
}
