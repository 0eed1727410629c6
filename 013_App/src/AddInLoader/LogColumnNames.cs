/*
 * Supplies fixed column-name strings for logs. LogColumnNameSet holds object and data-item names,
 * then eight names prefixed with SeizedResources and a dot, then the same eight names without the
 * prefix. SeizedResourceColumns holds the bare prefix.
 */
namespace AddInLoader
{
	static class LogColumnNames
	{
		public static class LogColumnNameSet
		{
			// object part
			public const string AssociatedObject = "AssociatedObject";
			public const string ExecutionID = "ExecutionID";
			public const string IDNumber = "IDNumber";

			// Data items
			public const string PrimaryToken = "PrimaryToken";
			public const string TimeStarted = "TimeStarted";
			public const string TimeInProcess = "TimeInProcess";
			public const string SequenceNumber = "SequenceNumber";

			public const string Name = "Name";
			
			// seized resources
			public const string SeizedResourcesNumberItems = "SeizedResources.NumberItems";
			/// <summary>
			/// Each prefixed value is the prefix, a dot and the matching unprefixed name:
			/// SeizedResourcesFirstItem is "SeizedResources" + "." + "FirstItem". Renaming one name
			/// means changing it in both groups.
			/// </summary>
			public const string SeizedResourcesFirstItem = "SeizedResources.FirstItem";
			public const string SeizedResourcesLastItem = "SeizedResources.LastItem";
			public const string SeizedResourcesIndexOfItem = "SeizedResources.IndexOfItem";
			public const string SeizedResourcesItemAtIndex = "SeizedResources.ItemAtIndex";
			public const string SeizedResourcesContains = "SeizedResources.Contains";
			
			public const string SeizedResourcesCapacitySeizedOf = "SeizedResources.CapacitySeizedOf";
			public const string SeizedResourcesAggregateEfficiency = "SeizedResources.AggregateEfficiency";

			public const string NumberItems = "NumberItems";
			public const string FirstItem = "FirstItem";
			public const string LastItem = "LastItem";
			public const string IndexOfItem = "IndexOfItem";
			public const string ItemAtIndex = "ItemAtIndex";
			public const string Contains = "Contains";
			public const string CapacitySeizedOf = "CapacitySeizedOf";
			public const string AggregateEfficiency = "AggregateEfficiency";
		}

		public static class SeizedResourceColumns
		{
			/// <summary>
			/// Equals the prefix part of the dotted SeizedResources names in LogColumnNameSet.
			/// </summary>
			public const string SeizedResources = "SeizedResources";
		}
	}
}
