/*
 * Lists the path decorators from a project's SharedStore. With no project there is no list to
 * show, and the items are marked as not editable. Editing an item asks the host to show a view for
 * the wrapped object; selecting one asks the host to close that object's view.
 */
using App.Caching;
using App.Drawing;
using App.Model2;
using Commands;
using Displays;

namespace App.ResourceLogs
{
	/// <summary>
	/// Read-only list of the path decorators shared by a project.
	/// </summary>
	internal class ProjectObjectPanel : ObjectListBase<PathDecorator>
	{
		public ProjectObjectPanel(ProjectController projectController, ICollectionTracker<PathDecorator> list)
			: base(projectController, list)
		{
		}

		protected override ICollectionTracker<PathDecorator> GetProjectObjectListFrom(FreeSpaceSteeringModel project)
		{
			if (project != null)
				return project.SharedStore;
			return null;
		}

		protected override bool ObjectsAreEditable
		{
			get { return false; }
		}

		public override void EditObject(IBrowsableObject item)
		{
			GetHost().ShowView2(((ObjectItem)item).GetObject());
		}

		public override void SelectObject(IBrowsableObject item)
		{
			GetHost().CloseView2(((ObjectItem)item).GetObject());
		}
	}
}
