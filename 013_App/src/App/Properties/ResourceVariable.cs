using App.Model;
using Dorvetec.DorvetecEnums;

namespace App.Properties
{
    /// <summary>
    /// A list state (saved as "ListState"): its value is one entry of a list, so it has no
    /// numeric data type, and its initial value is the text of that entry.
    /// </summary>
    internal class ResourceVariable : StateVariable2
    {
        public ResourceVariable(string name, bool isTableState, bool isTimeDriven)
            : base(name, isTableState, isTimeDriven, NumericDataType.None)
        {
        }

        /// <summary>The entry the state starts with; empty until one is chosen.</summary>
        public string InitialStateValue { get; set; } = string.Empty;
    }
}
