/*
 * Import or export progress, with fixed values 0 to 4; Pending is 0 and so the default.
 */
namespace BrideLin.Enum
{
    public enum ImportExportStatus
    {
        Pending = 0,
        Running = 1,
        Complete = 2,
        Cancelled = 3,
        Failed = 4
    }
}
