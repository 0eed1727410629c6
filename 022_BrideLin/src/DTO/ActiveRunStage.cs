/*
 * Stages of an active run; None is 0 and the default.
 */
namespace BrideLin.DTO;
public enum ActiveRunStage { None, LoadModel, Import, RunReplications, RunPlan, Export, Publish };
