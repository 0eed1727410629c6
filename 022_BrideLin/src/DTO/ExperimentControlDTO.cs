/*
 * Describes one experiment control: its type, property type, default and model values as strings,
 * display name, category and offered value selections.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentControlDTO
    {
        public string Name { get; set; }
        public ExperimentControlType Type { get; set; }
        public string PropertyType { get; set; }
        public string DefaultValue { get; set; }
        public string ModelValue { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string[] ValueSelections { get; set; }
    }
	#endregion
}
