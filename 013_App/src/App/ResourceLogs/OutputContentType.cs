namespace App.ResourceLogs
{
	/// <summary>
	/// Which of the output logs is shown: debug output of the data imports, or results output of
	/// the data exports. Any other value shows the automation script messages.
	/// </summary>
	internal enum OutputContentType
	{
		DataImports,
		DataExports
	}
}
