/*
 * Pairs a parameter name with its value, both kept as strings.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentAddInParameterValuesDTO
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
	#endregion
}
