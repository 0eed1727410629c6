/*
 * Kinds of control value for an experiment; with no explicit numbers, Other is 0 and so the
 * default.
 */
namespace BrideLin.DTO
{
    public enum ExperimentControlType
    {
        Other,
        Integer,
        Real,
        Boolean,
        Enum,
        List,
        DateTime,
        Color
    }
}
