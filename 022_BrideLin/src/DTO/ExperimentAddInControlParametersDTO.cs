/*
 * Groups the parameter definitions an add-in declares for one named control.
 */
namespace BrideLin.DTO
{
    public class ExperimentAddInControlParametersDTO
    {
        public string ControlName { get; set; }
        public ExperimentAddInParameterDTO[] ControlParameters { get; set; }
    }
}
