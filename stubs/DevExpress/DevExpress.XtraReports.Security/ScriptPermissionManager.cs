// Stand-in for the reporting library's script permission (DevExpress.XtraReports.Security.ScriptPermissionManager,
// ExecutionMode): whether report scripts may run; this stand-in runs no scripts, it keeps the setting.
namespace DevExpress.XtraReports.Security
{
    public enum ExecutionMode
    {
        Deny,
        Unrestricted
    }

    public class ScriptPermissionManager
    {
        public ScriptPermissionManager(ExecutionMode mode)
        {
            Mode = mode;
        }

        public static ScriptPermissionManager GlobalInstance { get; set; } = new ScriptPermissionManager(ExecutionMode.Deny);

        public ExecutionMode Mode { get; }
    }
}
