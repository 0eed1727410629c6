/*
 * Experiment control with a value kind, a default value given as a string, its allowed values, and
 * its own parameters.
 */
using System;

namespace GalteZa
{
    public interface IExperimentControl
    {
        string Name { get; }
        ExperimentControlType Type { get; }
        string DefaultValueString { get; }
        string[] PossibleValues { get; }
        IExperiment Experiment { get; }
        IExperimentParameters Parameters { get; }
    }
}
