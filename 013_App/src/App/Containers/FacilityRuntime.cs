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
		/// The object view the facility is drawn from.
		/// </summary>
		public ObjectView GetPrimaryObjectView() => GetProject() as ObjectView;

		/// <summary>
		/// The named views of the facility.
		/// </summary>
		public NamedViewsFactory GetNamedViews() => namedViews;
	}
}

namespace App.ListViews
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using App.Adapters2;
	using App.Tokens;
	using Commands;
	using Displays;

	/// <summary>
	/// The named views (saved cameras) of an object view, as a facility view and the facility
	/// runtime offer them: the list the view keeps, and going to, adding and updating views
	/// through the camera of the display showing it.
	/// </summary>
	internal class NamedViewsFactory
	{
		private readonly ObjectView view;

		private readonly NamedViewsFactoryContext namedViews;

		public NamedViewsFactory(ObjectView view, Func<IDisplayOptions> displayOptions, Func<ProjectController> editorContext)
		{
			this.view = view;
			namedViews = new NamedViewsFactoryContext(view, displayOptions, editorContext, true);
		}

		/// <summary>
		/// The named views of the view.
		/// </summary>
		public SceneView.INamedViews GetNamedViews() => namedViews;

		/// <summary>
		/// The object view the named views belong to (its selection is the view's).
		/// </summary>
		public ObjectView GetCurrentView() => view;

		public ObjectView C() => view;

		public ObjectView GetView() => view;

		public ObjectView GetObjectView() => view;

		private double followDistanceRatio;

		/// <summary>
		/// The follow distance ratio the view saves with its layout (FollowDistanceRatio) and sets again when read.
		/// </summary>
		public double GetFollowDistanceRatio() => followDistanceRatio;

		public void SetFollowDistanceRatio(double ratio)
		{
			followDistanceRatio = ratio;
		}

		/// <summary>
		/// A key pressed in the view: the named view whose hot key it is is gone to; false when no
		/// view has it, so the view handles the key itself.
		/// </summary>
		public bool HandleKey(char key, ColumnFlags keyCode, ColumnFlags modifiers, App.Model2.IConstructionHost host)
		{
			return namedViews.HandleKey(key);
		}

		/// <summary>
		/// The entity instance kept ready for dragging a definition into the view: a drag of its
		/// definition shows it instead of creating a new instance, and leaving the view hides it
		/// again. Null while none is kept.
		/// </summary>
		public App.Facility.AttachedObjectType DragInstance { get; set; }

		/// <summary>
		/// The agents the view shows.
		/// </summary>
		public IEnumerable<AgentModel.Agent2> ActiveAgents => view.GetActiveAgents();

		/// <summary>
		/// A mouse-down in the view, before selection: the named views have nothing in the view to
		/// hit, so it is left to the view.
		/// </summary>
		public bool HandleMouseDownBeforeSelection(AldaLix.Ray ray, SceneView.SelectionModifiers modifiers, App.Model2.IConstructionHost host)
		{
			return false;
		}

		/// <summary>
		/// The camera is about to be moved by the user: it leaves the named view it was cycled to,
		/// so the next cycle starts again from the first view.
		/// </summary>
		public void OnCameraMoving()
		{
			namedViews.ResetCycle();
		}

		/// <summary>
		/// The view is closing: the instance kept for dragging is let go.
		/// </summary>
		public void Dispose()
		{
			DragInstance = null;
		}

		/// <summary>
		/// The named views of an object view over the camera of the display showing it; going to a
		/// view moves the camera there, animated or at once.
		/// </summary>
		internal class NamedViewsFactoryContext : SceneView.INamedViews
		{
			private readonly ObjectView view;

			private readonly Func<IDisplayOptions> displayOptions;

			private readonly Func<ProjectController> editorContext;

			private readonly bool animate;

			/// <summary>The view CycleNamedViews went to last; -1 before the first.</summary>
			private int cycleIndex = -1;

			public NamedViewsFactoryContext(ObjectView view, Func<IDisplayOptions> displayOptions, Func<ProjectController> editorContext, bool animate)
			{
				this.view = view;
				this.displayOptions = displayOptions;
				this.editorContext = editorContext;
				this.animate = animate;
			}

			public IList<NamedView> ViewList => view.GetViewList();

			public string NextNamedViewName => view.CreateNewViewName();

			/// <summary>
			/// Adds a view of the given name holding the display's current camera.
			/// </summary>
			public NamedView AddNamedView(string name)
			{
				NamedView namedView = new NamedView(view, name, displayOptions().CurrentCameraSetup, null);
				view.GetViewList().Add(namedView);
				return namedView;
			}

			/// <summary>
			/// The view takes the display's current camera.
			/// </summary>
			public void UpdateCameraForView(NamedView namedView)
			{
				namedView.ViewSettings = displayOptions().CurrentCameraSetup;
			}

			/// <summary>
			/// Forgets the view CycleNamedViews went to last.
			/// </summary>
			public void ResetCycle()
			{
				cycleIndex = -1;
			}

			/// <summary>
			/// Goes to the view after the one it went to last, back to the first after the last.
			/// </summary>
			public void CycleNamedViews()
			{
				IList<NamedView> views = view.GetViewList();
				if (views.Count == 0)
				{
					return;
				}
				cycleIndex = (cycleIndex + 1) % views.Count;
				GoToView(views[cycleIndex]);
			}

			public Image ThumbnailFor(NamedView namedView)
			{
				return displayOptions()?.ThumbnailFor(namedView.ViewSettings);
			}

			public void GoToView(NamedView namedView)
			{
				displayOptions()?.SetView(namedView.Name, namedView.ViewSettings, animate);
			}

			/// <summary>
			/// Goes to the view whose hot key is the key; false when no view has it.
			/// </summary>
			public bool HandleKey(char key)
			{
				NamedView namedView = view.GetViewList().FirstOrDefault(v => v.HotKey == key.ToString());
				if (namedView == null)
				{
					return false;
				}
				GoToView(namedView);
				return true;
			}
		}
	}

	/// <summary>
	/// Selecting an object in a view that shows named views: a named view is selected by going to
	/// it.
	/// </summary>
	internal static class NamedViewSelection
	{
		/// <summary>
		/// Goes to the named view the object is, through the display showing the view; false when
		/// the object is not a named view or no display shows the view, so the caller selects it
		/// itself.
		/// </summary>
		public static bool TryGoTo(ObjectView view, IDisplayOptions displayOptions, object obj)
		{
			NamedView namedView = obj as NamedView;
			if (namedView == null || displayOptions == null)
			{
				return false;
			}
			displayOptions.SetView(namedView.Name, namedView.ViewSettings, true);
			return true;
		}
	}
}
