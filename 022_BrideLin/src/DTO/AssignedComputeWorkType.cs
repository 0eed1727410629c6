/*
 * Kinds of assigned compute work; None, value 0, is the default.
 */
namespace BrideLin.DTO;
public enum AssignedComputeWorkType { None, ExperimentRun };
