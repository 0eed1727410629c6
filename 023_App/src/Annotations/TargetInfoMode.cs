namespace Annotations
{
    /// <summary>
    /// What a target's tooltip tells of it: its plan value, or its upper or lower bound with the
    /// probability of keeping within it.
    /// </summary>
    internal enum TargetInfoMode
    {
        Planned,
        Upper,
        Lower
    }
}
