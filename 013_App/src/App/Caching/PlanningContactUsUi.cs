/*
 * Adapts a contact-log container and a project controller to the selection-provider contract for a
 * view that exposes nothing selectable. The selection members return empty, null or false for
 * every input. The display name is read from export settings built from the container on each get,
 * and links open through the controller's host window.
 */
using System.Collections.Generic;
using System.Linq;
using App.ListViews;
using App.Model;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Engine;

namespace App.Caching;

internal class PlanningContactUsUi : ISelectionProvider
{
    private readonly ExperimentRunner contactLogContainer;
    private readonly ProjectController controller;
        
    public PlanningContactUsUi(ExperimentRunner logContainer, ProjectController projectController)
    {
        contactLogContainer = logContainer;
        controller = projectController;
    }

    private ExperimentRunner GetContactLogContainer() =>
        contactLogContainer;

    private ProjectController GetController() =>
        controller;

    public string DisplayName
    {
        get
        {
            var settings =
                ExportSettings.
                    A(GetContactLogContainer().aZ());

            return settings.Hsa;
        }
    }

    public void OpenLink2(string link)
    {
        // The null-conditional call means opening a link does nothing, rather than throwing, when
        // the controller has no host window.
        GetController().GetHostWindow()?.
            OpenLink(link);
    }

    public IEnumerable<object> SelectedObjects =>
        Enumerable.Empty<object>();
        
    public PropertyGridContext SelectionContext =>
        null;
        
    public string Description =>
        null;
        
    public bool OwnsObject(object o) =>
        false;
        
    public bool SelectObject(object o, string contextMenuItemId) =>
        false;
}
