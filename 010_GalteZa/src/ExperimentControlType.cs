/*
 * Value kinds an IExperimentControl reports through Type; None is 0 and the default.
 */
using System;

namespace GalteZa
{
    public enum ExperimentControlType
    {
        None,
        Real,
        Integer,
        Boolean,
        Enum,
        List
    }
}
