namespace AddInDefinitions
{
    /// <summary>
    /// String property names used as lookup keys. The Seized values are the plain item names with
    /// "SeizedResources." in front, so a renamed item must be renamed in both its plain and Seized
    /// forms. For example, SeizedNumberItems is "SeizedResources." followed by NumberItems. The
    /// string values must match the names being looked up exactly, and IdNumber and ExecutionId
    /// keep the upper-case "ID" spelling in their values.
    /// </summary>
    internal static class PropertyNameCatalog
    {
        /// <summary>
        /// Constants for the most often referenced properties when enumerating properties.
        /// </summary>
        public static class SeizedResourceKeys
        {
            /// <summary>
            /// SeizedResources
            /// </summary>
            public const string SeizedResources = "SeizedResources";
        }

        /// <summary>
        /// Constants for the most often used properties when enumerating properties.
        /// </summary>
        public static class TokenKeys
        {
            /// <summary>
            /// PrimaryToken
            /// </summary>
            public const string PrimaryToken = "PrimaryToken";

            /// <summary>
            /// AssociatedObject
            /// </summary>
            public const string AssociatedObject = "AssociatedObject";

            /// <summary>
            /// SequenceNumber
            /// </summary>
            public const string SequenceNumber = "SequenceNumber";

            /// <summary>
            /// IDNumber
            /// </summary>
            public const string IdNumber = "IDNumber";

            /// <summary>
            /// Name
            /// </summary>
            public const string Name = "Name";

            /// <summary>
            /// ExecutionID
            /// </summary>
            public const string ExecutionId = "ExecutionID";

            /// <summary>
            /// TimeStarted
            /// </summary>
            public const string TimeStarted = "TimeStarted";

            /// <summary>
            /// TimeInProcess
            /// </summary>
            public const string TimeInProcess = "TimeInProcess";

            /// <summary>
            /// SeizedResources.NumberItems
            /// </summary>
            public const string SeizedNumberItems = "SeizedResources.NumberItems";

            /// <summary>
            /// SeizedResources.FirstItem
            /// </summary>
            public const string SeizedFirstItem = "SeizedResources.FirstItem";

            /// <summary>
            /// SeizedResources.LastItem
            /// </summary>
            public const string SeizedLastItem = "SeizedResources.LastItem";

            /// <summary>
            /// SeizedResources.IndexOfItem
            /// </summary>
            public const string SeizedIndexOfItem = "SeizedResources.IndexOfItem";

            /// <summary>
            /// SeizedResources.ItemAtIndex
            /// </summary>
            public const string SeizedItemAtIndex = "SeizedResources.ItemAtIndex";

            /// <summary>
            /// SeizedResources.Contains
            /// </summary>
            public const string SeizedContains = "SeizedResources.Contains";

            /// <summary>
            /// SeizedResources.CapacitySeizedOf
            /// </summary>
            public const string SeizedCapacityOf = "SeizedResources.CapacitySeizedOf";

            /// <summary>
            /// SeizedResources.AggregateEfficiency
            /// </summary>
            public const string SeizedAggregateEfficiency = "SeizedResources.AggregateEfficiency";

            /// <summary>
            /// NumberItems
            /// </summary>
            public const string NumberItems = "NumberItems";

            /// <summary>
            /// FirstItem
            /// </summary>
            public const string FirstItem = "FirstItem";

            /// <summary>
            /// LastItem
            /// </summary>
            public const string LastItem = "LastItem";

            /// <summary>
            /// IndexOfItem
            /// </summary>
            public const string IndexOfItem = "IndexOfItem";

            /// <summary>
            /// ItemAtIndex
            /// </summary>
            public const string ItemAtIndex = "ItemAtIndex";

            /// <summary>
            /// Contains
            /// </summary>
            public const string Contains = "Contains";

            /// <summary>
            /// CapacitySeizedOf
            /// </summary>
            public const string CapacitySeizedOf = "CapacitySeizedOf";

            /// <summary>
            /// AggregateEfficiency
            /// </summary>
            public const string AggregateEfficiency = "AggregateEfficiency";
        }
    }
}
