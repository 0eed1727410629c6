/*
 * Holds the chosen parameter values for one named control, the value side of
 * ExperimentAddInControlParametersDTO.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentAddInControlParametersValuesDTO
    {
        public string ControlName { get; set; }
        public ExperimentAddInParameterValuesDTO[] ControlParameters { get; set; }
    }
	#endregion
}
