/*
 * Decides visibility of decorator drawing commands from the active model view's external info.
 * When the result of X() is a LinkElement, the commands show only if l() returns exactly one
 * container and it is a Line2 with a non-null Decorator; otherwise they always show.
 */
using App.Containers;
using App.Support2;
using App.Tokens;
using Commands;
using Displays;
using Dorvetec.Subdermal;
using System.Collections.Generic;
using App.Links;

namespace App.Commands2
{
    internal class ExternalViewDecoratorDrawingCommandsShownCommand : CommandBase
    {
        public ExternalViewDecoratorDrawingCommandsShownCommand()
            : base(DorvetecCommand.ExternalViewDecoratorDrawingCommandsShown)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => ShowExternalViewDecoratorDrawing;

        private void ShowExternalViewDecoratorDrawing(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            ExternalSource view = projectController.ActiveModelView();
            if ((object)view?.GetExternalInfo()?.X() is LinkElement)
            {
                IList<IDisplayContainer> list = view?.GetExternalInfo()?.l();
                command.SetVisible(list != null && list.Count == 1 && list[0] is Line2 line && line.Decorator != null);
            }
            else
            {
                // This branch also covers the case with no active view, since a null cast to
                // object is not a LinkElement.
                command.SetVisible(true);
            }
        }
    }
}
