using System.ComponentModel.DataAnnotations;
using App.Facility;
using App.Support2;
using App.Tables;
using Commands;
using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;
using Editing;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that allows the user to set a file location for their link vertex data.
    /// </summary>
    class LoadGISLinkVertexDataCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LoadGISLinkVertexDataCommand() : base(DorvetecCommand.LoadGISLinkVertexData)
        {
        }

        /// <summary>
        /// Handler for updating the menu.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    // Always enabled; the table to load is supplied as the value when the command
                    // runs.
                    context.SetEnabled(true);
                };
            } 
        }

        /// <summary>
        /// Command executive.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return context =>
                    {
                        ProjectController controller = context.GetCommandManager().GetController();
                        Table2? linkObject = context.GetCurrentValue() as Table2;
            
                        // The value must be a table and a run must be active, or nothing happens.
                        if (linkObject == null || controller.ActiveRun == null)
                        {
                            return;
                        }

                        LoadGISLinkVertexOptions loadGISLinkVertexOptions = new LoadGISLinkVertexOptions();
                        // A cancelled prompt, or no host window, stops the load.
                        if (controller.GetHostWindow()?.PromptWithObject(loadGISLinkVertexOptions, LocalizedStrings.LoadGISLinkVertexDataPromptTitle()) != true)
                        {
                            return;
                        }

                        FacilityModel facility = controller.ActiveRun.GetFacility();
                        // Notifications, execution of the active set and model updates are held
                        // back and batched until the densified links are built, then released in
                        // reverse order.
                        using (controller.GetHostWindow()?.NotifyInLongOperation())
                        using (controller.SuppressNotifications())
                        using (facility.BeginBulkUpdate())
                        using (facility.Runtime?.GetActiveSet()?.SuspendExecution())
                        using (facility.BeginBatch())
                        {
                            TableLinkHelpers.BuildDensifiedLinks(linkObject, controller.ActiveRun, controller, controller.GetModelViewContainer().GetFileManager(), loadGISLinkVertexOptions.ReduceVertices);
                        }
                    };
            }
        }
    }
}

namespace Dorvetec.Subdermal.Commands
{
    /// <summary>
    /// Additional options for how to handle the incoming GIS link.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class LoadGISLinkVertexOptions
    {
        /// <summary>The name of the reduce vertex option.</summary>
        public static string ReduceVerticesName => App.Support2.LocalizedStrings.LoadGISLinkVertexDataReduceVerticesName();

        /// <summary>The short description of the reduce vertex option.</summary>
        public static string ReduceVerticesDesc => App.Support2.LocalizedStrings.LoadGISLinkVertexDataReduceVerticesDescription();

        /// <summary>Reduce vertices to straighten out orientations should it be desired.</summary>
        [Display(ResourceType = typeof(LoadGISLinkVertexOptions), Name = nameof(ReduceVerticesName), Description = nameof(ReduceVerticesDesc))]
        [System.ComponentModel.DefaultValue(true)]
        public bool ReduceVertices { get; set; } = true;
    }
}
