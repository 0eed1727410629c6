/*
 * Log that can be exported through its bindings, either for an interactive run or for a plan.
 */
namespace GalteZa
{
    public interface IExportableLog
    {
        IDataExportBindings ExportBindings { get; }
        IDataExportResult ExportForInteractive();
        IDataExportResult ExportForPlan();
    }
}
