/*
 * Declares engine enums across several namespaces: snapshot reasons, table value retention and
 * start time, task states, node occupancy changes, element scope and numeric data types. No member
 * is given a value, so each enum numbers from 0 and its first member is the default.
 */
namespace Dorvetec.Engine.Statistics
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RecordStateSnapshotReason
    {
        Unspecified,
        ValueOrParameterChanged,
        AccelerationDurationEnded
    }
}

namespace Dorvetec.Engine.Tables
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum KeepValuesBetweenRunsOption
    {
        Never,
        Always,
        OnRunRestart
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TableStartTimeType
    {
        SameAsRun,
        Specific
    }
}

namespace Dorvetec.Engine.TaskSequences
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TaskState
    {
        /// <summary>
        /// Inactive is value 0, so a TaskState field never set reads as Inactive.
        /// </summary>
        Inactive,
        NotReady,
        Executing,
        Suspended,
        Constrained,
        Finished,
        Cancelled
    }
}

namespace Dorvetec.Nodes
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum NodeOccupancyChangeType
    {
        EnteredNode,
        ExitedNode
    }
}

namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ElementScope
    {
        Private,
        Public
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public enum NumericDataType
    {
        /// <summary>
        /// None is value 0, so a NumericDataType field never set reads as None.
        /// </summary>
        None,
        Real,
        Integer,
        Boolean,
        List,
        DateTime
    }
}
