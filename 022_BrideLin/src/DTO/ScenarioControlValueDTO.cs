namespace BrideLin.DTO
{
    /// <summary>
    /// Scenario Control Value
    /// </summary>
    public class ScenarioControlValueDTO
    {
        /// <summary>
        /// ExperimentControlName
        /// </summary>
        public string ExperimentControlName
        {
            // The name identifies the experiment control, and the display name and category exist
            // only for presentation.
            get;
            set;
        }

        /// <summary>
        /// ExperimentControlDisplayName
        /// </summary>
        public string ExperimentControlDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// ExperimentControlCategory
        /// </summary>
        public string ExperimentControlCategory
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the scenario
        /// </summary>
        public string Value
        {
            // The value is carried as a string whatever the control's type, so the consumer must
            // parse it.
            get;
            set;
        }
    }
}
