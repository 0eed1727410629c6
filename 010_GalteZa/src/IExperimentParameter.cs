/*
 * Named, typed experiment parameter whose value is held as a string.
 */
using System;

namespace GalteZa
{
    public interface IExperimentParameter
    {
        string Name { get; }
        ExperimentParameterType Type { get; }
        string Value { get; set; }
    }
}
