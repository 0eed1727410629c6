using App.Model;
using Dorvetec.DorvetecEnums;

namespace App.Properties
{
    /// <summary>
    /// A list state (saved as "ListState"): its value is one entry of a list, so it has no
    /// numeric data type, and its initial value is the text of that entry.
    /// </summary>
    internal class ResourceVariable : StateVariable2, GalteZa.IListTableStateColumn
    {
        public ResourceVariable(string name, bool isTableState, bool isTimeDriven)
            : base(name, isTableState, isTimeDriven, NumericDataType.None)
        {
        }

        /// <summary>The entry the state starts with; empty until one is chosen.</summary>
        public string InitialStateValue { get; set; } = string.Empty;

        /// <summary>The string list whose entries the state takes (as add-ins set it).</summary>
        public GalteZa.INamedList StringList { get; set; }

        string GalteZa.IListStateDefinition.InitialValue
        {
            get => InitialStateValue;
            set => InitialStateValue = value ?? string.Empty;
        }
    }
}
