using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Enumeration of Data Source Types.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum DataSourceType
	{
		/// <summary>
		/// The data source will be a table.
		/// </summary>
		Table,

		/// <summary>
		/// The data source will be a list state.
		/// </summary>
		ListState,

		/// <summary>
		/// The data source will be a queue state.
		/// </summary>
		QueueState
	}
}
