/*
 * Read-only identity of a results item: its unit type, object type and name, data source,
 * category, data item, logging category, and whether the data item was defaulted.
 */
using Dorvetec.DorvetecEnums;

namespace Containers
{
	interface IResultsIdentity
	{
		UnitType UnitType { get; }

		string ResultsObjectType { get; }
		string ResultsObjectName { get; }
		string ResultsDataSource { get; }

		string ResultsFullDataSource { get; }
		string ResultsCategory { get; }

		string ResultsDataItem { get; }

		string LoggingDisplayCategory { get; }
		bool IsDefaultedResultsDataItem { get; }
	}
}
