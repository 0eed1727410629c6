/*
 * Gathers an add-in's parameter definitions: general ones plus those grouped per control and per
 * response; AddInParametersInfoDTO mirrors this shape with values.
 */
namespace BrideLin.DTO
{
    public class ExperimentAddInSchemaDTO
    {
        public ExperimentAddInParameterDTO[] Parameters { get; set; }
        public ExperimentAddInControlParametersDTO[] ControlParameters { get; set; }
        public ExperimentAddInResponseParametersDTO[] ResponseParameters { get; set; }
    }
}
