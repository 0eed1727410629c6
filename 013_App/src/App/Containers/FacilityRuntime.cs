using System;
using App.Adapters2;
using App.ListViews;
using App.Tokens;
using Commands;

namespace App.Containers
{
	/// <summary>
	/// The model view's drawing of a facility over its object view, with the named views (saved
	/// cameras) of that object view.
	/// </summary>
	internal class FacilityRuntime : SceneView
	{
		private readonly NamedViewsFactory namedViews;

		public FacilityRuntime(ObjectView view) : base(view)
		{
			namedViews = new NamedViewsFactory(view, new Func<IDisplayOptions>(GetViewControl), new Func<ProjectController>(GetEditorContext));
		}

		/// <summary>
		/// The project controller the view edits through.
		/// </summary>
		public void A(ProjectController controller) => SetEditorContext(controller);

		/// <summary>
		/// The object view the facility is drawn from.
		/// </summary>
		public ObjectView GetPrimaryObjectView() => GetProject() as ObjectView;

		/// <summary>
		/// The named views of the facility.
		/// </summary>
		public NamedViewsFactory aL() => namedViews;
	}
}
