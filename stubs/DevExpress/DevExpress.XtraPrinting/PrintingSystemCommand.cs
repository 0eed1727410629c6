// Stand-in for the printing library's preview commands (DevExpress.XtraPrinting.PrintingSystemCommand, CommandVisibility).
namespace DevExpress.XtraPrinting
{
    public enum PrintingSystemCommand
    {
        ClosePreview,
        Open,
        Save,
        Parameters
    }

    public enum CommandVisibility
    {
        None,
        All
    }
}
