/*
 * Carries the parameter values chosen for one experiment add-in, identified by a Guid, split into
 * general values and values grouped per control and per response.
 */
using System;

namespace BrideLin.DTO
{

    public class AddInParametersInfoDTO
    {
        public Guid ExperimentAddInId { get; set; }
        public string AddInName { get; set; }
        public ExperimentAddInParameterValuesDTO[] AddInParameters { get; set; }
        public ExperimentAddInControlParametersValuesDTO[] ControlsAddInParameters { get; set; }
        public ExperimentAddInResponseParametersValuesDTO[] ResponsesAddInParameters { get; set; }
    }
}
