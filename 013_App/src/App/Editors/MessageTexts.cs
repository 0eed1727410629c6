namespace App.Editors
{
    /// <summary>
    /// The texts the report designer and the scenario generator show in their messages and labels.
    /// </summary>
    internal static class MessageTexts
    {
        /// <summary>
        /// {0} the number of scenarios, {1} the counts of values of each included control joined
        /// with "*".
        /// </summary>
        public static string ScenarioGeneratorForm_NumberOfScenariosMessage => "{0} scenarios will be generated ({1}).";

        /// <summary>
        /// {0} a scenario name built from each included control's example value.
        /// </summary>
        public static string ScenarioGeneratorForm_ExampleScenarioNameMessage => "Example scenario name: {0}";

        public static string CloseSaveReportText => "The report has changed. Save the changes?";

        public static string CloseSaveReportCaption => "Report Designer";
    }
}
