namespace App.Editors
{
    /// <summary>
    /// The names of the parameters a report layout declares and the report views fill in: each
    /// parameter is named as its constant.
    /// </summary>
    internal static class ParameterNames
    {
        public const string Name = "Name";

        public const string ModelName = "ModelName";

        public const string ModelPath = "ModelPath";

        public const string ReportTitle = "ReportTitle";

        public const string Author = "Author";

        public const string DateCreated = "DateCreated";

        public const string CurrentTime = "CurrentTime";

        public const string StartTime = "StartTime";

        public const string EndTime = "EndTime";

        public const string UnitConversionFactor = "UnitConversionFactor";

        public const string UnitLabel = "UnitLabel";
    }
}
