/*
 * Holds the chosen parameter values for one named response, the value side of
 * ExperimentAddInResponseParametersDTO.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentAddInResponseParametersValuesDTO
    {
        public string ResponseName { get; set; }
        public ExperimentAddInParameterValuesDTO[] ResponseParameters { get; set; }
    }
	#endregion
}
