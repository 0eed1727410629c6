/*
 * Shows the documentation report options in a categorized settings dialog and, if the user
 * confirms, generates the report with those options. The command is always available and enabled.
 * A fresh options object and write context are made on every run, so choices do not carry over
 * between invocations.
 */
using App.Support2;
using Commands;
using Parsing;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;

namespace App.Edits
{
    internal class DocumentationReportSettingsCommand : CommandBase
    {
        public DocumentationReportSettingsCommand() : base(DorvetecCommand.ShowDocumentationReportSettings) { }

        public override string LongDescription => LocalizedStrings.ShowDocumentationReportSettingsLongDescription;

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            ctx.SetAvailable(true);
            ctx.SetEnabled(true);
        };

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();
            IWorkbenchServices graphics = controller.GetHostWindow();
            ProjectController.DocumentationOptions reportPage = new ProjectController.DocumentationOptions();
            // Cancelling the dialog returns false, and nothing is generated.
            if (graphics.PromptWithCategorizedObject(reportPage, LocalizedStrings.ShowDocumentationReportSettingsTitle, string.Empty))
            {
                XmlWriteContext writeContext = new XmlWriteContext();
                controller.GenerateDocumentationReport(writeContext, reportPage);
            }
        };
    }
}
