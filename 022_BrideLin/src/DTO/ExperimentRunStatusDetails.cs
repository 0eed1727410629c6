/*
 * Holds a run's status with its status and warning messages, its design errors and a flag that
 * marks a validation request.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunStatusDetails
    {
        public ExperimentRunStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public string WarningMessage { get; set; }
        public bool IsValidationRequest { get; set; }
        public ExperimentRunDesignErrorDTO[] DesignErrors { get; set; }
    }
}
