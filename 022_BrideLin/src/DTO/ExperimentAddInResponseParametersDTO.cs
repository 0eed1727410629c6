/*
 * Groups the parameter definitions an add-in declares for one named response.
 */
namespace BrideLin.DTO
{
    public class ExperimentAddInResponseParametersDTO
    {
        public string ResponseName { get; set; }
        public ExperimentAddInParameterDTO[] ResponseParameters { get; set; }
    }
}
