/*
 * Connects one project's scene to a display control. It mirrors display options onto an
 * IDisplayOptions control and turns mouse presses, drags and keys into selection and camera
 * changes. It also runs layer edits as undoable commands and saves and loads view state as XML.
 * Until SetViewControl supplies a control, option setters and XML loading write into
 * pendingViewState; attaching the control applies that state once and drops it. One gesture goes
 * through HandleDrawingClick, then MouseMove, then MouseUp, which share boxSelecting, preSelected,
 * pendingSelection and selectionBatch. Subclasses change behaviour through the virtual hooks, many
 * of which do nothing or return false here.
 */
namespace App.Adapters2
{
	using AddInContexts;
	using AddInRegistry;
	using AgentPopulations;
	using App.Drawing;
	using App.ListViews;
	using App.Model;
	using App.Model2;
	using App.ModelHelper;
	using App.Support2;
	using global::Commands;
	using Csv;
	using Displays;
	using Parsing;
	using AldaLix;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Xml;

	internal class SceneView : ISelectionProvider, IViewPersistable, IDisposable
	{
		public SceneView(ChangeKind project)
		{
			Project = project;
		}
		public ChangeKind GetProject()
		{
			return Project;
		}
		// The project shown by the view, under the name callers use.
		public ChangeKind V() => GetProject();
		/// <summary>
		/// Bit flags. Toggle is tested as a single bit, but multi-select is only the exact pair
		/// Additive|Exclusive (value 5), and Extended is never tested on its own.
		/// </summary>
		[Flags]
		public enum SelectionModifiers
		{
			/// <summary>
			/// No modifier keys
			/// </summary>
			None = 0, 
			Additive = 1, 
			Toggle = 2, 
			Exclusive = 4, 
			Extended = 8, 
		}
		/// <summary>
		/// Holds a click on an already-selected object that HandleDrawingClick defers. MouseMove
		/// resets it and MouseUp selects it, so a press that turns into a drag leaves the selection
		/// as it was.
		/// </summary>
		private struct PendingSelection
		{
			public IPositionedObject Target;
			public SelectionModifiers Modifiers;
			public bool HasNoTarget()
			{
				return (Target == null);
			}
			public static PendingSelection Cleared()
			{
				return new PendingSelection
				{
					Target = null,
					Modifiers = SelectionModifiers.None
				};
			}
		}
		/// <summary>
		/// Result of GetScaleLabel. ScaleFactor is 1 divided by the converter's factor and
		/// UnitSuffix is the unit name after a leading space; None, with factor 0 and a null
		/// suffix, is returned when no label applies.
		/// </summary>
		public struct ScaleLabel
		{
			public readonly double ScaleFactor;

			public readonly string UnitSuffix;
			public ScaleLabel(double scaleFactor, string unitSuffix)
			{
				ScaleFactor = scaleFactor;
				UnitSuffix = unitSuffix;
			}

			public static readonly ScaleLabel None = new ScaleLabel(0.0, null);
		}

		protected readonly ChangeKind Project;

		/// <summary>
		/// Set after construction through SetEditorContext. The layer methods dereference it
		/// without a null check, while GetScaleLabel and GetCharFromKey tolerate null.
		/// </summary>
		protected ProjectController EditorContext;
		public ProjectController GetEditorContext()
		{
			return EditorContext;
		}
		public void SetEditorContext(ProjectController editorContext)
		{
			EditorContext = editorContext;
		}

		/// <summary>
		/// Alias of GetEditorContext, as V() is of GetProject.
		/// </summary>
		public ProjectController v() => GetEditorContext();

		/// <summary>Whether an interaction on the view (a box selection, in a drawing view also a drawing operation) is still going on.</summary>
		public virtual bool IsActive()
		{
			return boxSelecting;
		}

		public bool ai() => IsActive();

		private IDisplayOptions viewControl;
		public IDisplayOptions GetViewControl()
		{
			return viewControl;
		}
		public void SetViewControl(IDisplayOptions control)
		{
			viewControl = control;
			// Attaching a control applies any state gathered while detached, then discards it, so
			// later setters go straight to the control.
			ApplyPendingViewState();
		}

		/// <summary>
		/// World point from the last hit test in HandleDrawingClick, kept for subclasses; it is not
		/// updated when Project.Htr is null, because no test runs then.
		/// </summary>
		protected Vector3 hitPoint;

		/// <summary>
		/// Last unit GetScaleLabel computed a label for; starting at -1 makes a first call with any
		/// other unit compute it.
		/// </summary>
		private int cachedUnit = -1;

		private ScaleLabel scaleLabel;

		/// <summary>
		/// Set when HandleDrawingClick starts a box and cleared in MouseUp; MouseMove only extends
		/// the box while it is set.
		/// </summary>
		private bool boxSelecting;
		private PendingSelection pendingSelection = PendingSelection.Cleared();

		/// <summary>
		/// Ray at the press; its origin and the current ray's origin give the two box corners.
		/// </summary>
		private Ray boxStartRay;

		/// <summary>
		/// Disposable taken from Project.s() when a box starts and disposed in MouseUp, so it spans
		/// the whole drag.
		/// </summary>
		private IDisposable selectionBatch;

		/// <summary>
		/// Snapshot of the selection when the box started; UpdateBoxSelection never adds or drops
		/// these items.
		/// </summary>
		private List<IPositionedObject> preSelected = new List<IPositionedObject>();

		/// <summary>
		/// Reset on each press; only MarkViewChanged sets it.
		/// </summary>
		private bool viewChanged;

		/// <summary>
		/// View state held while no control is attached, filled by ReadFromXml or shared from
		/// another view, and null otherwise. Setters write to it only when it exists, so before any
		/// load a setter called without a control has no effect.
		/// </summary>
		private ViewState pendingViewState;
		public EvlaRex.DisplayOrientation GetOrientation()
		{
			if (viewControl == null)
			{
				return EvlaRex.DisplayOrientation.Top;
			}
			return viewControl.Orientation;
		}
		public void SetOrientation(EvlaRex.DisplayOrientation orientation)
		{
			if (viewControl != null)
			{
				viewControl.Orientation = orientation;
			}
		}
		/// <summary>
		/// Up to GetSsaoEnabled, getters report false without a control. Setters write to the
		/// control, else to pendingViewState if one exists, else drop the value; SetSizeHint and
		/// SetDirectionHint have no pending branch, since ViewState has no field for them.
		/// </summary>
		public bool GetAxisVisible()
		{
			return (viewControl != null && viewControl.Axis);
		}
		public void SetAxisVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Axis = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetAxis(value);
				}
			}
		}
		public bool GetGridVisible()
		{
			return (viewControl != null && viewControl.Grid);
		}
		public void SetGridVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Grid = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetGrid(value);
				}
			}
		}
		public bool GetLabelsVisible()
		{
			return (viewControl != null && viewControl.Labels);
		}
		public void SetLabelsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Labels = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetLabels(value);
				}
			}
		}
		public bool GetLinkLabelsVisible()
		{
			return (viewControl != null && viewControl.LinkLabels);
		}
		public void SetLinkLabelsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.LinkLabels = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetLinkLabels(value);
				}
			}
		}
		public bool GetNodeLabelsVisible()
		{
			return (viewControl != null && viewControl.NodeLabels);
		}
		public void SetNodeLabelsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.NodeLabels = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetNodeLabels(value);
				}
			}
		}
		public bool GetDynamicLabelsVisible()
		{
			return (viewControl != null && viewControl.DynamicLabels);
		}
		public void SetDynamicLabelsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.DynamicLabels = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetDynamicLabels(value);
				}
			}
		}

		public bool GetBreakpointsVisible()
		{
			return (viewControl != null && viewControl.Breakpoints);
		}
		public void SetBreakpointsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Breakpoints = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetBreakpoints(value);
				}
			}
		}
		public bool GetSizeHint()
		{
			return (viewControl != null && viewControl.SizeHint);
		}
		public void SetSizeHint(bool value)
		{
			if (viewControl != null)
			{
				viewControl.SizeHint = value;
			}
		}
		public bool GetDirectionHint()
		{
			return (viewControl != null && viewControl.DirectionHint);
		}
		public void SetDirectionHint(bool value)
		{
			if (viewControl != null)
			{
				viewControl.DirectionHint = value;
			}
		}
		public bool GetPolylineArrows()
		{
			return (viewControl != null && viewControl.PolylineArrows);
		}
		public void SetPolylineArrows(bool value)
		{
			if (viewControl != null)
			{
				viewControl.PolylineArrows = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetLineArrows(value);
				}
			}
		}
		public bool GetNodesVisible()
		{
			return (viewControl != null && viewControl.Nodes);
		}
		public void SetNodesVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Nodes = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetNodes(value);
				}
			}
		}
		public bool GetQueuesVisible()
		{
			return (viewControl != null && viewControl.Queues);
		}
		public void SetQueuesVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Queues = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetQueues(value);
				}
			}
		}

		public bool GetLinksVisible()
		{
			return (viewControl != null && viewControl.Links);
		}
		public void SetLinksVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Links = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetLinks(value);
				}
			}
		}
		public bool GetStatusObjectsVisible()
		{
			return (viewControl != null && viewControl.StatusObjects);
		}
		public void SetStatusObjectsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.StatusObjects = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetStatusObjects(value);
				}
			}
		}
		public bool GetButtonsVisible()
		{
			return (viewControl != null && viewControl.Buttons);
		}
		public void SetButtonsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Buttons = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetButtons(value);
				}
			}
		}
		public bool GetShadowsVisible()
		{
			return (viewControl != null && viewControl.Shadows);
		}
		public void SetShadowsVisible(bool value)
		{
			if (viewControl != null)
			{
				viewControl.Shadows = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetShadows(value);
				}
			}
		}
		public bool GetSsaoEnabled()
		{
			return (viewControl != null && viewControl.SSAO);
		}
		public void SetSsaoEnabled(bool value)
		{
			if (viewControl != null)
			{
				viewControl.SSAO = value;
			}
			else
			{
				if (pendingViewState != null)
				{
					pendingViewState.SetSsao(value);
				}
			}
		}
		/// <summary>
		/// Kept on the view rather than the control; it is saved and loaded through ViewState's
		/// SnapToGrid flag.
		/// </summary>
		private bool objectDisplayEnabled = true;
		public bool GetObjectDisplayEnabled()
		{
			return objectDisplayEnabled;
		}
		public void SetObjectDisplayEnabled(bool value)
		{
			// Updating a pending state too keeps a later ApplyPendingViewState, which copies
			// SnapToGrid back into this field, from undoing the change.
			objectDisplayEnabled = value;
			if (pendingViewState != null)
			{
				pendingViewState.SetSnapToGrid(value);
			}
		}
		private bool perViewVisibility = true;
		/// <summary>The view's own visibility flag, which the view visibility command toggles.</summary>
		public bool GetPerViewVisibility()
		{
			return perViewVisibility;
		}
		public void SetPerViewVisibility(bool value)
		{
			perViewVisibility = value;
		}
		/// <summary>
		/// Color.Empty without a control; ViewState also treats Empty as unset and never saves it.
		/// </summary>
		public Color GetBackgroundColor()
		{
			if (viewControl != null)
			{
				return viewControl.BackgroundColor;
			}
			return Color.Empty;
		}
		public void SetBackgroundColor(Color color)
		{
			if (viewControl != null)
			{
				viewControl.BackgroundColor = color;
			}
		}
		/// <summary>
		/// Recomputes only when the run's distance unit differs from cachedUnit, and meters give
		/// None. Otherwise, when UnitConverter.A yields a factor, the label is 1/factor with the
		/// lower-cased unit name after a space; for example a factor of 4 gives ScaleFactor 0.25.
		/// Without an editor context, an active run or settings it returns None and leaves the
		/// cache alone.
		/// </summary>
		public virtual ScaleLabel GetScaleLabel()
		{
			if (EditorContext != null)
			{
				ExperimentRunner run = EditorContext.ActiveRun;
				if (run != null && run.GetSettings() != null)
				{
					int unit = run.GetSettings().GetDistanceDisplayUnits();
					if (cachedUnit != unit)
					{
						cachedUnit = unit;
						if (UnitTypes.A(unit))
						{
							scaleLabel = ScaleLabel.None;
						}
						else
						{
							double factor = 0.0;
							if (UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Length, unit, null, out factor))
							{
								scaleLabel = new ScaleLabel(1.0 / factor, string.Format(" {0}", UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Length, unit).ToLowerInvariant()));
							}
						}
					}
					return scaleLabel;
				}
			}
			return ScaleLabel.None;
		}

		/// <summary>
		/// FrameAll and RotateView do nothing when no control is attached.
		/// </summary>
		public void FrameAll()
		{
			if (viewControl != null)
			{
				viewControl.ViewAll();
			}
		}
		public void RotateView()
		{
			if (viewControl != null)
			{
				viewControl.ViewRotate();
			}
		}

		/// <summary>
		/// Subclass hook run first on every press; returning true ends HandleDrawingClick before
		/// any hit test or selection change.
		/// </summary>
		protected virtual bool HandleMouseDownBeforeSelection(Ray ray, SelectionModifiers modifiers, IConstructionHost host)
		{
			return false;
		}
		/// <summary>
		/// Returning true lets a subclass take over SelectClickedObject entirely, leaving the
		/// selection untouched.
		/// </summary>
		protected virtual bool OnBeforeSelectingObject(IPositionedObject item, SelectionModifiers modifiers)
		{
			return false;
		}

		/// <summary>
		/// Returning true keeps SelectClickedObject from adding the item; HandleDrawingClick also
		/// calls it when an already-selected item is clicked again.
		/// </summary>
		protected virtual bool OnSelectingObject(IPositionedObject item, SelectionModifiers modifiers)
		{
			return false;
		}

		/// <summary>
		/// Called when the current selection is cleared by the MouseClick event
		/// </summary>
		protected virtual void OnSelectionCleared()
		{
		}

		/// <summary>
		/// Called after each hit test with the hit point and the element, which is null for a click
		/// on empty space.
		/// </summary>
		protected virtual void OnObjectClicked(Vector3 location, IDrawingElement element)
		{
		}

		/// <summary>
		/// Get the info for the item at the given location, or null
		/// </summary>
		public virtual string GetInfoFor(Ray ray, IConstructionHost host)
		{
			return null;
		}

		private bool IsToggle(SelectionModifiers modifiers)
		{
			return ((modifiers & SelectionModifiers.Toggle) == SelectionModifiers.Toggle);
		}

		/// <summary>
		/// Exact match, not a bit test: Additive|Exclusive (5) passes, while Additive alone (1) or
		/// Additive|Exclusive|Toggle (7) does not.
		/// </summary>
		private bool IsMultiSelect(SelectionModifiers modifiers)
		{
			return (modifiers == (SelectionModifiers.Additive | SelectionModifiers.Exclusive));
		}
		/// <summary>
		/// Outside multi-select the click replaces the selection: clear, notify the hook, then add.
		/// It reports true even when a hook kept the item out, so callers treat the click as
		/// handled.
		/// </summary>
		private bool SelectClickedObject(IPositionedObject item, SelectionModifiers modifiers)
		{
			if (OnBeforeSelectingObject(item, modifiers))
			{
				return true;
			}
			if (!IsMultiSelect(modifiers))
			{
				Project.ClearSelection();
				OnSelectionCleared();
			}
			if (!OnSelectingObject(item, modifiers))
			{
				Project.AddToSelection(item);
			}
			return true;
		}
		/// <summary>
		/// An item counts as locked if it is edit-locked itself or sits on a locked layer;
		/// UpdateBoxSelection applies the same two checks inline.
		/// </summary>
		private bool IsEditLocked(IPositionedObject item)
		{
			ILockable lockable = item as ILockable;
			if (lockable != null && lockable.EditsLocked)
			{
				return true;
			}
			IDisplayContainer container = item as IDisplayContainer;
			if (container != null && Project.IsOnLockedLayer(container))
			{
				return true;
			}
			return false;
		}
		protected void MarkViewChanged()
		{
			viewChanged = true;
		}
		public bool IsViewChanged()
		{
			return viewChanged;
		}
		/// <summary>
		/// Returns true when the press was consumed. The order is the subclass hook, then the hit
		/// test. A selectable target is then handled under multi-select through Project.B, deferred
		/// until MouseUp when already selected, or selected at once. Empty space clears the
		/// selection unless multi-select and may start a box. A hit element whose Object is null
		/// falls through to false with nothing changed.
		/// </summary>
		public virtual bool HandleDrawingClick(Ray ray, SelectionModifiers modifiers, IConstructionHost host)
		{
			// Both flags describe the current gesture, so they are reset before anything can
			// return.
			viewChanged = false;
			boxSelecting = false;
			if (HandleMouseDownBeforeSelection(ray, modifiers, host))
			{
				return true;
			}
			IDrawingElement clicked = null;
			bool startBox;
			// Without Htr no hit test runs, clicked stays null and the press is handled as a click
			// on empty space.
			if (Project.Htr != null)
			{
				DisplayPlacement placement = Project.Htr.HitTest(new RayHit(ray, host));
				hitPoint = placement.CWR;
				clicked = placement.CWQ;
				if (placement.CWq != null)
				{
					// When CWq is present, its last element whose Object is a RunSpaceTarget
					// replaces CWQ as the clicked element.
					IDrawingElement runSpace = Enumerable.LastOrDefault(Enumerable.Where<IDrawingElement>(placement.CWq, (IDrawingElement element) => element.Object is RunSpaceTarget));
					if (runSpace != null)
					{
						clicked = runSpace;
					}
				}
				OnObjectClicked(hitPoint, clicked);
			}
			startBox = false;
			IPositionedObject target;
			if (clicked != null && clicked.Object != null)
			{
				target = clicked.Object;
				// Set only for a multi-select click while the selection HasItems and is not
				// IsSingle; such a click on a member is then routed to Project.B instead of
				// reselecting.
				bool deselectOnClick = (Project.GetSelection().HasItems() && !Project.GetSelection().IsSingle() && IsMultiSelect(modifiers));
				// A locked item under multi-select starts a box instead of being selected; without
				// multi-select a locked item goes on to the CanSelect check.
				if (IsEditLocked(target) && IsMultiSelect(modifiers))
				{
					startBox = true;
				}
				else
				{
					// An unselectable target ends the press unhandled, with no box.
					if (!Project.CanSelect(target))
					{
						return false;
					}
					// For a link node the check uses the node it references, and that node, not
					// the link, is passed to Project.B.
					if (deselectOnClick && target is ILinkNode && Project.GetSelection().A((IPositionedObject)((ILinkNode)target).ReferencedNode))
					{
						Project.B((IPositionedObject)((ILinkNode)target).ReferencedNode);
						return true;
					}
					if (Project.GetSelection().A(target) && (Project.GetSelection().IsSingle() || IsMultiSelect(modifiers)))
					{
						if (deselectOnClick)
						{
							Project.B(target);
							return true;
						}
						if (OnSelectingObject(target, modifiers))
						{
							Project.AddToSelection((IPositionedObject)null);
						}
					}
					else if (!IsMultiSelect(modifiers) && Project.GetSelection().A(target))
					{
						// A plain click on a member of a selection that is not IsSingle is
						// deferred. If the mouse then moves, the target is cleared and the drag
						// keeps the selection; on MouseUp it becomes a normal select. With Toggle
						// set nothing is deferred and the press returns false.
						if (!IsToggle(modifiers))
						{
							pendingSelection = new PendingSelection
							{
								Target = target,
								Modifiers = modifiers
							};
						}
					}
					else
					{
						// Only targets the selection's A does not report reach here, and they are
						// selected at once.
						return SelectClickedObject(target, modifiers);
					}
				}
			}
			else if (clicked == null)
			{
				// Empty space clears the selection unless multi-select. A box starts only under
				// multi-select, so a plain click here just clears and returns false.
				if (!IsMultiSelect(modifiers))
				{
					Project.ClearSelection();
					OnSelectionCleared();
				}
				startBox = true;
			}
			if (startBox && IsMultiSelect(modifiers))
			{
				// preSelected lets the box add and drop only what it touches itself, and the
				// Project.s() disposable stays open until MouseUp.
				preSelected.Clear();
				Project.GetSelection().ForEach(new Action<IPositionedObject>(AddToPreSelection));
				boxSelecting = true;
				boxStartRay = ray;
				selectionBatch = Project.s();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Any move cancels a deferred click. While a box is active it resizes the host's box from
		/// the two ray origins, re-runs the region hit test and reports true; otherwise it reports
		/// false.
		/// </summary>
		public virtual bool MouseMove(Ray ray, SelectionModifiers modifiers, IConstructionHost host)
		{
			pendingSelection = PendingSelection.Cleared();
			if (boxSelecting)
			{
				if (host != null && host.BoxSelection != null)
				{
					host.BoxSelection.SetBoxExtents(boxStartRay.Origin, ray.Origin);
				}
				if (Project.Htr != null)
				{
					DisplayWrapper[] hits = Project.Htr.RubberBandRegionHitTest(new RayPair(host, boxStartRay, ray));
					UpdateBoxSelection(hits);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Brings the selection in line with the box on each move. current is the selection minus
		/// preSelected, which is what earlier moves added, and hits are the selectable, unlocked
		/// objects inside the box. Example: preSelected {A}, selection {A,B,C} and hits {C,D} give
		/// current {B,C}, toDeselect {B} and new hits {D}. B goes to Project.B and D to
		/// AddToSelection, while A is never touched.
		/// </summary>
		private void UpdateBoxSelection(DisplayWrapper[] hitWrappers)
		{
			List<IPositionedObject> current = new List<IPositionedObject>();
			Project.GetSelection().ForEach(delegate(IPositionedObject item)
			{
				current.Add(item);
			});
			current.RemoveAll((IPositionedObject item) => this.preSelected.Contains(item));
			List<IPositionedObject> hits = new List<IPositionedObject>();
			DisplayWrapper[] wrappers = hitWrappers;
			for (int index = 0; index < wrappers.Length; index++)
			{
				DisplayWrapper wrapper = wrappers[index];
				IPositionedObject candidate = wrapper.CWV.Object;
				if (candidate != null && Project.CanSelect(candidate))
				{
					ILockable lockable = candidate as ILockable;
					if (lockable == null || !lockable.EditsLocked)
					{
						IDisplayContainer container = candidate as IDisplayContainer;
						if (container == null || !Project.IsOnLockedLayer(container))
						{
							hits.Add(candidate);
						}
					}
				}
			}
			List<IPositionedObject> toDeselect = new List<IPositionedObject>(current);
			toDeselect.RemoveAll((IPositionedObject item) => hits.Contains(item));
			hits.RemoveAll((IPositionedObject item) => current.Contains(item));
			// All changes from one move run inside a single Project.s() scope.
			using (Project.s())
			{
				foreach (IPositionedObject item in toDeselect)
				{
					Project.B(item);
				}
				foreach (IPositionedObject item in hits)
				{
					Project.AddToSelection(item);
				}
			}
		}

		/// <summary>
		/// Called from MouseUp if the subclass has not already handled it.
		/// </summary>
		protected virtual bool HandleMouseUp(Ray ray, SelectionModifiers modifiers, IConstructionHost host)
		{
			return false;
		}

		/// <summary>
		/// Ends the box first, disposing the object opened at the press, and only then resolves a
		/// deferred click, so that change falls outside the box's scope. The subclass HandleMouseUp
		/// runs only when no deferred click was selected, because SelectClickedObject always
		/// reports true.
		/// </summary>
		public virtual bool MouseUp(Ray ray, SelectionModifiers modifiers, IConstructionHost host)
		{
			preSelected.Clear();
			boxSelecting = false;
			if (host != null && host.BoxSelection != null)
			{
				host.BoxSelection.ClearBox();
			}
			if (selectionBatch != null)
			{
				selectionBatch.Dispose();
				selectionBatch = null;
			}

			if (!pendingSelection.HasNoTarget())
			{
				IPositionedObject target = pendingSelection.Target;
				SelectionModifiers targetModifiers = pendingSelection.Modifiers;
				// Cleared before selecting, so a later MouseUp cannot select the same target
				// again.
				pendingSelection = PendingSelection.Cleared();
				if (SelectClickedObject(target, targetModifiers))
				{
					return true;
				}
			}

			if (HandleMouseUp(ray, modifiers, host))
			{
				return true;
			}
			return false;
		}

		public virtual bool ShouldAutoScroll
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The drag-and-drop hooks do nothing here and report the event as not handled.
		/// </summary>
		public virtual bool DragEnter(Ray ray, string data, IConstructionHost host)
		{
			return false;
		}

		public virtual bool DragOver(Ray ray, IConstructionHost host)
		{
			return false;
		}

		public virtual void DragLeave()
		{
		}

		public virtual void DragDrop(Ray ray, IConstructionHost host)
		{
		}

		/// <summary>
		/// Works only in a perspective view. It moves the eye to height 1.7, levels and normalises
		/// the view direction, then rotates it 5 degrees about UNIT_Y × direction, a horizontal
		/// axis at right angles to the view, so the camera pitches by 5 degrees. Example: level
		/// direction (0,0,1) gives axis (1,0,0). For other orientations, or with no control, it
		/// changes nothing and returns false.
		/// </summary>
		public bool NudgeCamera()
		{
			if (viewControl != null)
			{
				CameraSettings camera = viewControl.CurrentCameraSetup;
				if (camera.Orientation == EvlaRex.DisplayOrientation.Perspective)
				{
					OnChangeViewCamera();
					Vector3 location = camera.Location;
					location.y = 1.7f;
					camera.Location = location;
					Vector3 direction = camera.Direction;
					direction.y = 0.0f;
					direction = direction.NormalisedCopy;
					Quaternion rotation = default(Quaternion);
					rotation.FromAngleAxis(new Radian(new Degree(5.0)), Vector3.UNIT_Y.CrossProduct(direction));
					direction = rotation * direction;
					camera.Direction = direction;
					viewControl.SetView(null, camera, true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When true, HandleKey ignores the default-view and help keys; rotating and nudging still
		/// work.
		/// </summary>
		protected virtual bool ViewIsFixed
		{
			get
			{
				return false;
			}
		}

		protected virtual void OnChangeViewCamera()
		{
		}

		/// <summary>
		/// Maps a key through the host window's input helper; a missing link in that chain, or no
		/// mapping, yields '\0'. With cHg in the modifiers the case is forced: lower when ciP is
		/// also set, upper otherwise.
		/// </summary>
		protected char GetCharFromKey(ColumnFlags key, ColumnFlags modifiers)
		{
			char result;
			char? mapped = EditorContext?.GetHostWindow()?.InputHelper?.CharFromVirtualKey(key, modifiers);
			result = mapped.GetValueOrDefault();
			if (modifiers.HasFlag(ColumnFlags.cHg))
			{
				if (modifiers.HasFlag(ColumnFlags.ciP))
				{
					result = Char.ToLower(result);
				}
				else
				{
					result = Char.ToUpper(result);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only when a key acted. The default-view and help keys need a control and a
		/// view that is not fixed, and the display toggles also need
		/// SupportsPerViewVisibilitySetup. The toggles flip the control's flags directly, except
		/// chl, which goes through SetObjectDisplayEnabled so a pending state stays in step.
		/// </summary>
		public virtual bool HandleKey(ColumnFlags key, ColumnFlags modifiers, IConstructionHost host)
		{
			switch (key)
			{
				case ColumnFlags.cHy:
					if (!ViewIsFixed && viewControl != null)
					{
						// The hook runs before the control changes the camera, as with the other
						// camera keys.
						OnChangeViewCamera();
						viewControl.SetDefaultView(EvlaRex.DisplayOrientation.Top);
						return true;
					}
					break;
				case ColumnFlags.cHZ:
					if (!ViewIsFixed && viewControl != null)
					{
						OnChangeViewCamera();
						viewControl.SetDefaultView(EvlaRex.DisplayOrientation.Perspective);
						return true;
					}
					break;
				case ColumnFlags.chG:
					if (!ViewIsFixed && viewControl != null)
					{
						viewControl.ToggleHelp();
						return true;
					}
					break;
				case ColumnFlags.chk:
					if (viewControl != null && SupportsPerViewVisibilitySetup)
					{
						viewControl.Axis = !viewControl.Axis;
						return true;
					}
					break;
				case ColumnFlags.chI:
					if (viewControl != null && SupportsPerViewVisibilitySetup)
					{
						viewControl.Labels = !viewControl.Labels;
						return true;
					}
					break;
				case ColumnFlags.chJ:
					if (viewControl != null && SupportsPerViewVisibilitySetup)
					{
						viewControl.NodeLabels = !viewControl.NodeLabels;
						return true;
					}
					break;
				case ColumnFlags.chh:
					if (viewControl != null && SupportsPerViewVisibilitySetup)
					{
						viewControl.LinkLabels = !viewControl.LinkLabels;
						return true;
					}
					break;
				case ColumnFlags.chf:
					if (viewControl != null && SupportsPerViewVisibilitySetup)
					{
						viewControl.Grid = !viewControl.Grid;
						return true;
					}
					break;
				case ColumnFlags.chl:
					if (viewControl != null && SupportsPerViewVisibilitySetup)
					{
						SetObjectDisplayEnabled(!GetObjectDisplayEnabled());
						return true;
					}
					break;
				case ColumnFlags.chL:
					if (viewControl != null)
					{
						OnChangeViewCamera();
						viewControl.ViewRotate();
						return true;
					}
					break;
				case ColumnFlags.chn:
					if (NudgeCamera())
					{
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Null here; a view offering named views returns an INamedViews implementation.
		/// </summary>
		public virtual INamedViews NamedViews
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The literal "[Default]" is mapped to null before the ChangeDefaultViewCommand runs
		/// through the project context's HUX.
		/// </summary>
		internal void ChangeDefaultView(string layerName)
		{
			if (NameComparer.a(layerName, "[Default]"))
			{
				layerName = null;
			}
			EditorContext.GetProjectContext().HUX.Execute(new ChangeDefaultViewCommand(GetProject(), layerName));
		}

		/// <summary>
		/// Prompts with a unique suggested name and runs an AddLayerCommand with the answer; a null
		/// answer ends without a command.
		/// </summary>
		internal void RenameLayer()
		{
			string layerName = PromptForLayerName(LocalizedStrings.LayerNamePrompt());
			if (layerName == null)
			{
				return;
			}
			EditorContext.GetProjectContext().HUX.Execute(new AddLayerCommand(GetProject(), layerName));
		}

		/// <summary>
		/// Works on the layer named by GetProject().x() and does nothing when that is null. The
		/// prompt starts from that name and validates the trimmed text, accepting it unchanged. A
		/// blank or null answer runs nothing; otherwise the trimmed name goes into a
		/// RenameLayerCommand.
		/// </summary>
		internal void AddLayer()
		{
			string currentName = GetProject().x();
			if (currentName == null)
			{
				return;
			}
			string newName = EditorContext.GetHostWindow().PromptForString(LocalizedStrings.kL(), LocalizedStrings.LayerNamePrompt(), currentName, new StringTransform((string text) => ValidateLayerRename(currentName, text.Trim())));
			if (!string.IsNullOrWhiteSpace(newName))
			{
				newName = newName.Trim();
				EditorContext.GetProjectContext().HUX.Execute(new RenameLayerCommand(GetProject(), currentName, newName));
			}
		}

		internal void DeleteLayer()
		{
			if (GetProject().x() == null)
			{
				return;
			}
			// Confirmation, defaulting to No, is asked only when the layer holds elements; an
			// empty layer is deleted without a question.
			if (Enumerable.Any(GetProject().GetElementsOnLayer(GetProject().x())) && !EditorContext.GetHostWindow().AskYesNoQuestionAndPreferNo(string.Format(LocalizedStrings.KB(), GetProject().x()), null, null))
			{
				return;
			}
			EditorContext.GetProjectContext().HUX.Execute(new DeleteLayerCommand(GetProject(), GetProject().x()));
		}

		/// <summary>
		/// ToggleLayerVisibility and ToggleLayerLock act on the x() layer and do nothing when it is
		/// null; each command reads the current flag when built.
		/// </summary>
		public void ToggleLayerVisibility()
		{
			if (GetProject().x() == null)
			{
				return;
			}
			EditorContext.GetProjectContext().HUX.Execute(new ToggleLayerVisibilityCommand(GetProject(), GetProject().x()));
		}

		public void ToggleLayerLock()
		{
			if (GetProject().x() == null)
			{
				return;
			}
			EditorContext.GetProjectContext().HUX.Execute(new ToggleLayerLockCommand(GetProject(), GetProject().x()));
		}

		/// <summary>
		/// Only selected items that are IDisplayContainer move, and with none nothing runs.
		/// "[Default]" is mapped to null, and any other name must already pass HasLayer, or the
		/// call is ignored.
		/// </summary>
		public void MoveSelectedToLayer(string layerName)
		{
			IEnumerable<IDisplayContainer> selected = Enumerable.AsEnumerable(Enumerable.OfType<IDisplayContainer>(Project.GetSelection().GetItems()));
			if (!Enumerable.Any(selected))
			{
				return;
			}
			if (NameComparer.a(layerName, "[Default]"))
			{
				layerName = null;
			}
			else if (!Project.HasLayer(layerName))
			{
				return;
			}
			// The command reads each item's current layer while being built, before Execute runs
			// Do, so Undo can put each item back.
			EditorContext.GetProjectContext().HUX.Execute(new MoveObjectsToLayerCommand(Project, layerName, selected));
		}

		public void MoveAllObjectsToLayer()
		{
			IEnumerable<IDisplayContainer> selected = Enumerable.AsEnumerable(Enumerable.OfType<IDisplayContainer>(Project.GetSelection().GetItems()));
			if (!Enumerable.Any(selected))
			{
				return;
			}
			// Unlike MoveSelectedToLayer, the target comes from a prompt for a new unique name,
			// and the command marks the layer as new when X() lacks it.
			string layerName = PromptForLayerName(LocalizedStrings.LayerNamePromptForSelectedObjects());
			if (layerName == null)
			{
				return;
			}
			EditorContext.GetProjectContext().HUX.Execute(new MoveObjectsToLayerCommand(Project, layerName, selected));
		}

		private string PromptForLayerName(string prompt)
		{
			// Suggests MakeUniqueName("Layer ", LayerExists) and validates each entry with
			// ValidateLayerName; callers treat null as no name given.
			string layerName = NameValidator.MakeUniqueName("Layer ", new Predicate<string>(LayerExists));
			layerName = EditorContext.GetHostWindow().PromptForString(LocalizedStrings.AddLayerTitle(), prompt, layerName, new StringTransform(ValidateLayerName));
			return layerName;
		}

		/// <summary>
		/// Returns error text, or null when the name is acceptable. The duplicate check comes
		/// first, so "[Default]" and names already in X() get the duplicate message; blank names
		/// get the empty-name message.
		/// </summary>
		internal string ValidateLayerName(string layerName)
		{
			if (Enumerable.Contains(GetProject().X(), layerName) || NameComparer.a(layerName, "[Default]"))
			{
				return LocalizedStrings.DuplicateLayerNameError();
			}
			if (string.IsNullOrWhiteSpace(layerName))
			{
				return LocalizedStrings.NameMustHaveCharacters();
			}
			return null;
		}

		internal string ValidateLayerRename(string currentName, string newName)
		{
			// A rename back to the current name, as NameComparer.a judges it, is accepted without
			// the duplicate check, which would otherwise reject a name already in X().
			if (NameComparer.a(newName, currentName))
			{
				return null;
			}
			return ValidateLayerName(newName);
		}

		public virtual IEnumerable<object> SelectedObjects
		{
			get
			{
				// Empty, never null, when there is no project or no selection.
				if (GetProject() == null || GetProject().GetSelection() == null)
				{
					return Enumerable.Empty<object>();
				}
				return GetProject().GetSelection().GetItems();
			}
		}

		public PropertyGridContext SelectionContext
		{
			get
			{
				if (GetProject() == null)
				{
					return null;
				}
				return GetProject().SelectionContext;
			}
		}

		/// <summary>
		/// Runs only with both a control and a pending state. It pushes the state to the control,
		/// copies its SnapToGrid flag into objectDisplayEnabled, then drops the state so later
		/// setters go straight to the control.
		/// </summary>
		private void ApplyPendingViewState()
		{
			if (viewControl != null && pendingViewState != null)
			{
				pendingViewState.UpdateView(viewControl, this);
				objectDisplayEnabled = pendingViewState.GetSnapToGrid();
				pendingViewState = null;
			}
		}

		public virtual string Description
		{
			get
			{
				return null;
			}
		}

		public virtual bool OwnsObject(object item)
		{
			return false;
		}

		public virtual bool SelectObject(object item, string name)
		{
			return false;
		}

		/// <summary>
		/// Null here, so WriteToXml writes nothing for a base view.
		/// </summary>
		public virtual string XmlElementName
		{
			get
			{
				return null;
			}
		}

		protected virtual void WriteXmlAttributes(XmlWriter writer)
		{
		}

		/// <summary>
		/// Writes nothing when there is neither a control nor a pending state, and prefers a fresh
		/// snapshot of the live control over the pending state. FromView does not capture
		/// objectDisplayEnabled, so the snapshot gets it as SnapToGrid before writing.
		/// </summary>
		public void WriteToXml(XmlWriter writer, XmlWriteContext context)
		{
			if (XmlElementName != null)
			{
				if (viewControl != null || pendingViewState != null)
				{
					writer.WriteStartElement(XmlElementName);
					WriteXmlAttributes(writer);
					if (viewControl != null)
					{
						ViewState state = CreateViewState();
						state.FromView(viewControl, this);
						state.SetSnapToGrid(GetObjectDisplayEnabled());
						state.WriteToXml(writer);
					}
					else if (pendingViewState != null)
					{
						pendingViewState.WriteToXml(writer);
					}
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Subclasses return a derived ViewState; reading, writing and copying all go through this
		/// object.
		/// </summary>
		protected virtual ViewState CreateViewState()
		{
			return new ViewState();
		}

		protected virtual void ReadXmlAttributes(XmlReader reader)
		{
		}

		/// <summary>
		/// Reads one XmlElementName element through XmlHelper.A. The starter replaces
		/// pendingViewState with a fresh state, and the handler passes each child to it. If a
		/// pending state existed before the call, the ender puts that state back and takes only the
		/// newly read camera into it.
		/// </summary>
		public bool ReadFromXml(XmlReader reader, LoadContext context, object owner)
		{
			ViewState previousState = pendingViewState;
			return XmlHelper.A(reader, XmlElementName,
				new XmlHelper.ElementReadAction((XmlReader elementReader) => ReadXmlAttributes(elementReader)),
				new XmlHelper.ElementStarter((XmlReader elementReader) =>
				{
					pendingViewState = CreateViewState();
					if (context.L() < 160)
					{
						// Turned off before the stored flags are read, so an explicit NodeLabels
						// entry still wins; this applies when context.L() is below 160.
						pendingViewState.SetNodeLabels(false);
					}
					return null;
				}),
				new XmlHelper.ElementHandler((XmlReader elementReader) => pendingViewState.ReadFromXml(reader)),
				new XmlHelper.ElementEnder((XmlReader elementReader) =>
				{
					if (previousState != null)
					{
						CameraSettings camera = pendingViewState.GetCameraSetup();
						pendingViewState = previousState;
						pendingViewState.SetCameraSetup(camera);
					}
					if (context.L() < 232 && pendingViewState != null)
					{
						// This runs after reading, so for context.L() below 232 it overrides any
						// stored Breakpoints value with the labels flag.
						pendingViewState.SetBreakpoints(pendingViewState.GetLabels());
					}
					if (pendingViewState != null)
					{
						// Each view returned by SynchronizedViewStateViews gets a copy and keeps
						// its own pending camera; the base method returns no views.
						foreach (SceneView view in SynchronizedViewStateViews(owner as ModelViewManager))
						{
							if (view != null)
							{
								view.ApplySharedViewState(pendingViewState);
							}
						}
					}
					// Takes effect only if a control is already attached; otherwise the state
					// waits for SetViewControl.
					ApplyPendingViewState();
				}));
		}

		internal virtual IEnumerable<SceneView> SynchronizedViewStateViews(ModelViewManager manager)
		{
			return Enumerable.Empty<SceneView>();
		}

		/// <summary>
		/// When false, HandleKey ignores the display-toggle keys.
		/// </summary>
		public virtual bool SupportsPerViewVisibilitySetup
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Copies another view's state but keeps this view's camera when it had a pending state;
		/// without one, the camera comes from the shared state. The copy is applied at once if a
		/// control is attached.
		/// </summary>
		private void ApplySharedViewState(ViewState state)
		{
			CameraSettings camera = default(CameraSettings);
			bool keepCamera = false;
			if (pendingViewState != null)
			{
				camera = pendingViewState.GetCameraSetup();
				keepCamera = true;
			}
			pendingViewState = state.CreateCopy();
			if (pendingViewState != null)
			{
				if (keepCamera)
				{
					pendingViewState.SetCameraSetup(camera);
				}
				ApplyPendingViewState();
			}
		}

		public virtual void Dispose()
		{
		}

		private void AddToPreSelection(IPositionedObject item)
		{
			preSelected.Add(item);
		}

		private bool LayerExists(string layerName)
		{
			return Enumerable.Contains(GetProject().X(), layerName);
		}

		/// <summary>
		/// Named camera views a subclass can offer through NamedViews.
		/// </summary>
		public interface INamedViews
		{
			System.Collections.Generic.IList<NamedView> ViewList
			{
				get;
			}

			string NextNamedViewName
			{
				get;
			}
			NamedView AddNamedView(string name);
			void UpdateCameraForView(NamedView view);
			void CycleNamedViews();
			System.Drawing.Image ThumbnailFor(NamedView view);
			void GoToView(NamedView view);
			bool HandleKey(char key);
		}

		/// <summary>
		/// Records the x() layer at construction, so Undo restores the layer active when the
		/// command was built, not when Do ran.
		/// </summary>
		private class ChangeDefaultViewCommand : IUndoableAction
		{
			private readonly ChangeKind project;
			private readonly string layerName;
			private readonly string previousLayerName;
			private readonly bool layerVisible;
			public ChangeDefaultViewCommand(ChangeKind project, string layerName)
			{
				this.project = project;
				this.layerName = layerName;
				previousLayerName = this.project.x();
				if (this.layerName != null)
				{
					this.project.A(layerName, out layerVisible);
				}
			}

			public void Do()
			{
				project.SetActiveLayer(layerName);
			}
			public void Undo()
			{
				project.SetActiveLayer(previousLayerName);
			}

			public override string ToString()
			{
				// Null prints as "[Default]", matching the mapping in ChangeDefaultView.
				return string.Format(LocalizedStrings.ActionSetActiveLayer(), layerName ?? "[Default]");
			}
		}

		/// <summary>
		/// Do calls project.A with the name and makes that layer active. Undo works in the opposite
		/// order, restoring the earlier active layer before calling project.a.
		/// </summary>
		private class AddLayerCommand : IUndoableAction
		{
			private readonly ChangeKind project;

			private readonly string layerName;

			private readonly string previousLayerName;
			public AddLayerCommand(ChangeKind project, string layerName)
			{
				this.project = project;
				this.layerName = layerName;
				previousLayerName = this.project.x();
			}

			public void Do()
			{
				project.A(layerName);
				project.SetActiveLayer(layerName);
			}
			public void Undo()
			{
				project.SetActiveLayer(previousLayerName);
				project.a(layerName);
			}

			public override string ToString()
			{
				return string.Format(LocalizedStrings.AddLayer(), layerName);
			}
		}

		/// <summary>
		/// Undo is Do with the two names swapped.
		/// </summary>
		private class RenameLayerCommand : IUndoableAction
		{
			private readonly ChangeKind project;
			private readonly string oldName;
			private readonly string newName;
			public RenameLayerCommand(ChangeKind project, string oldName, string newName)
			{
				this.project = project;
				this.oldName = oldName;
				this.newName = newName;
			}

			public void Do()
			{
				project.A(oldName, newName);
			}
			public void Undo()
			{
				project.A(newName, oldName);
			}
			public override string ToString()
			{
				return string.Format(LocalizedStrings.ActionRenameLayer(), oldName, newName);
			}
		}

		/// <summary>
		/// Do keeps the LayerRecord that project.a returns and Undo hands it to project.A, so Undo
		/// needs a prior Do; a second Do replaces the record.
		/// </summary>
		private class DeleteLayerCommand : IUndoableAction
		{
			private readonly ChangeKind project;

			private readonly string layerName;

			private ChangeKind.LayerRecord removedLayer;
			public DeleteLayerCommand(ChangeKind project, string layerName)
			{
				this.project = project;
				this.layerName = layerName;
			}
			public void Do()
			{
				removedLayer = project.a(layerName);
			}
			public void Undo()
			{
				project.A(removedLayer);
			}

			public override string ToString()
			{
				return string.Format(LocalizedStrings.RemoveLayer(), layerName);
			}
		}

		/// <summary>
		/// The target value is fixed when the command is built: the flag read through
		/// project.A(layerName, out) is negated. Example: it reads true, so Do passes false and
		/// Undo passes true. Repeating Do applies the same value again rather than toggling.
		/// </summary>
		private class ToggleLayerVisibilityCommand : IUndoableAction
		{
			private readonly ChangeKind project;
			private readonly string layerName;
			private readonly bool visible;
			public ToggleLayerVisibilityCommand(ChangeKind project, string layerName)
			{
				this.project = project;
				this.layerName = layerName;
				this.project.A(this.layerName, out visible);
				visible = !visible;
			}

			public void Do()
			{
				project.A(layerName, visible);
			}
			public void Undo()
			{
				project.A(layerName, !visible);
			}

			public override string ToString()
			{
				return string.Format(LocalizedStrings.ActionSetLayerVisible(), layerName, visible);
			}
		}
		/// <summary>
		/// Same pattern as the visibility command, through the a overloads.
		/// </summary>
		private class ToggleLayerLockCommand : IUndoableAction
		{
			private readonly ChangeKind project;
			private readonly string layerName;
			private readonly bool locked;
			public ToggleLayerLockCommand(ChangeKind project, string layerName)
			{
				this.project = project;
				this.layerName = layerName;
				this.project.a(this.layerName, out locked);
				locked = !locked;
			}

			public void Do()
			{
				project.a(layerName, locked);
			}
			public void Undo()
			{
				project.a(layerName, !locked);
			}

			public override string ToString()
			{
				return string.Format(LocalizedStrings.ActionSetLayerLocked(), layerName, locked);
			}
		}
		/// <summary>
		/// previousLayers pairs each item with its GetLayer result at construction. layerIsNew is
		/// set only for a named target missing from X(); then Undo also calls project.a on that
		/// name after restoring the items. A null target never counts as new.
		/// </summary>
		private class MoveObjectsToLayerCommand : IUndoableAction
		{
			private readonly ChangeKind project;
			private readonly string layerName;
			private readonly bool layerIsNew;
			private readonly Tuple<IDisplayContainer, string>[] previousLayers;
			public MoveObjectsToLayerCommand(ChangeKind project, string layerName, IEnumerable<IDisplayContainer> items)
			{
				this.project = project;
				this.layerName = layerName;
				// ToArray enumerates the items now, so later selection changes do not alter what
				// the command moves.
				previousLayers = Enumerable.ToArray<Tuple<IDisplayContainer, string>>(Enumerable.Select<IDisplayContainer, Tuple<IDisplayContainer, string>>(items, CaptureLayer));
				if (this.layerName != null)
				{
					layerIsNew = !this.project.X().Contains(layerName);
				}
			}

			public void Do()
			{
				project.A(previousLayers, layerName);
			}
			public void Undo()
			{
				project.A(previousLayers);
				if (layerIsNew)
				{
					project.a(layerName);
				}
			}

			public override string ToString()
			{
				return string.Format(LocalizedStrings.MoveObjectsToLayer(), layerName ?? "[Default]");
			}

			private Tuple<IDisplayContainer, string> CaptureLayer(IDisplayContainer item)
			{
				return new Tuple<IDisplayContainer, string>(item, project.GetLayer(item));
			}

		}
		/// <summary>
		/// Snapshot of a view's camera and display flags, used while no control is attached, for
		/// XML and for sharing between views. The field initializers are the defaults, and
		/// WriteToXml omits any flag still at its default.
		/// </summary>
		protected class ViewState
		{
			private CameraSettings cameraSetup;
			private bool axis = true;

			private bool grid = true;

			private bool labels = true;

			private bool linkLabels;

			private bool nodeLabels = true;

			private bool dynamicLabels = true;

			private bool breakpoints = true;

			private bool lineArrows = true;

			private bool nodes = true;

			private bool queues = true;

			private bool links = true;

			private bool statusObjects = true;

			private bool buttons = true;

			private bool shadows;

			private bool ssao;

			private bool snapToGrid;

			private Color background = Color.Empty;

			public virtual ViewState CreateCopy()
			{
				// Shallow copy; every field is a bool, a Color or the camera setup.
				return (ViewState)MemberwiseClone();
			}

			/// <summary>
			/// Copies everything UpdateView sets. snapToGrid is not read from the control, because
			/// SceneView sets it separately.
			/// </summary>
			public virtual void FromView(IDisplayOptions options, SceneView view)
			{
				cameraSetup = options.CurrentCameraSetup;
				axis = options.Axis;
				grid = options.Grid;
				labels = options.Labels;
				linkLabels = options.LinkLabels;
				nodeLabels = options.NodeLabels;
				dynamicLabels = options.DynamicLabels;
				breakpoints = options.Breakpoints;
				lineArrows = options.PolylineArrows;
				nodes = options.Nodes;
				queues = options.Queues;
				links = options.Links;
				statusObjects = options.StatusObjects;
				buttons = options.Buttons;
				shadows = options.Shadows;
				ssao = options.SSAO;
				background = options.BackgroundColor;
			}

			public virtual void UpdateView(IDisplayOptions options, SceneView view)
			{
				options.SetView(null, cameraSetup, false);
				options.Axis = axis;
				options.Grid = grid;
				options.Labels = labels;
				options.LinkLabels = linkLabels;
				options.NodeLabels = nodeLabels;
				options.DynamicLabels = dynamicLabels;
				options.Breakpoints = breakpoints;
				options.PolylineArrows = lineArrows;
				options.Nodes = nodes;
				options.Queues = queues;
				options.Links = links;
				options.StatusObjects = statusObjects;
				options.Buttons = buttons;
				options.Shadows = shadows;
				options.SSAO = ssao;
				options.BackgroundColor = background;
			}
			/// <summary>
			/// By default a flag is written only when false, which fits flags that default to true.
			/// Callers pass the value itself as shouldWrite for flags that default to false, so
			/// those are written only when true. Example: with grid false and every other flag at
			/// its default, ObjectDisplay holds only Grid. The element opens on the first flag
			/// written.
			/// </summary>
			private void WriteFlag(XmlWriter writer, bool value, string name, ref bool elementStarted, bool? shouldWrite = null)
			{
				if (!shouldWrite.HasValue)
				{
					shouldWrite = !value;
				}
				if (shouldWrite.Value)
				{
					if (!elementStarted)
					{
						writer.WriteStartElement("ObjectDisplay");
						elementStarted = true;
					}
					XmlHelper.a(writer, name, value.ToString());
				}
			}

			/// <summary>
			/// The camera is always written. ObjectDisplay appears only when some flag is off its
			/// default or a background is set, and it is closed only if it was opened.
			/// </summary>
			public virtual void WriteToXml(XmlWriter writer)
			{
				cameraSetup.WriteXml(writer);
				bool elementStarted = false;
				WriteFlag(writer, axis, "Axis", ref elementStarted);
				WriteFlag(writer, grid, "Grid", ref elementStarted);
				WriteFlag(writer, labels, "Labels", ref elementStarted);
				WriteFlag(writer, linkLabels, "AlwaysShowLinkLabels", ref elementStarted, linkLabels);
				WriteFlag(writer, nodeLabels, "NodeLabels", ref elementStarted);
				WriteFlag(writer, dynamicLabels, "DynamicLabels", ref elementStarted);
				WriteFlag(writer, breakpoints, "Breakpoints", ref elementStarted);
				WriteFlag(writer, lineArrows, "LineArrows", ref elementStarted);
				WriteFlag(writer, nodes, "Nodes", ref elementStarted);
				WriteFlag(writer, queues, "Queues", ref elementStarted);
				WriteFlag(writer, links, "Links", ref elementStarted);
				WriteFlag(writer, statusObjects, "StatusObjects", ref elementStarted);
				WriteFlag(writer, buttons, "Buttons", ref elementStarted);
				WriteFlag(writer, shadows, "Shadows", ref elementStarted, shadows);
				WriteFlag(writer, ssao, "SSAO", ref elementStarted, ssao);
				WriteFlag(writer, snapToGrid, "SnapToGrid", ref elementStarted, snapToGrid);
				if (background != Color.Empty)
				{
					if (!elementStarted)
					{
						writer.WriteStartElement("ObjectDisplay");
						elementStarted = true;
					}
					XmlHelper.A(writer, "Background", background);
				}
				if (elementStarted)
				{
					writer.WriteEndElement();
				}
			}
			/// <summary>
			/// Offers the element first to the camera, then as ObjectDisplay; false tells the
			/// caller that neither recognised it.
			/// </summary>
			public virtual bool ReadFromXml(XmlReader reader)
			{
				if (cameraSetup.ReadXml(reader))
				{
					return true;
				}
				if (XmlHelper.A(reader, "ObjectDisplay", new XmlHelper.ElementReadAction(ReadObjectDisplay), (XmlHelper.ElementHandler)null))
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// These names must match the ones WriteToXml uses; link labels travel as
			/// AlwaysShowLinkLabels.
			/// </summary>
			private void ReadObjectDisplay(XmlReader reader)
			{
				XmlHelper.A(reader, "Axis", new Action<bool>(ReadAxis));
				XmlHelper.A(reader, "Grid", new Action<bool>(ReadGrid));
				XmlHelper.A(reader, "Labels", new Action<bool>(ReadLabels));
				XmlHelper.A(reader, "AlwaysShowLinkLabels", new Action<bool>(ReadLinkLabels));
				XmlHelper.A(reader, "NodeLabels", new Action<bool>(ReadNodeLabels));
				XmlHelper.A(reader, "DynamicLabels", new Action<bool>(ReadDynamicLabels));
				XmlHelper.A(reader, "Breakpoints", new Action<bool>(ReadBreakpoints));
				XmlHelper.A(reader, "LineArrows", new Action<bool>(ReadLineArrows));
				XmlHelper.A(reader, "Nodes", new Action<bool>(ReadNodes));
				XmlHelper.A(reader, "Queues", new Action<bool>(ReadQueues));
				XmlHelper.A(reader, "Links", new Action<bool>(ReadLinks));
				XmlHelper.A(reader, "StatusObjects", new Action<bool>(ReadStatusObjects));
				XmlHelper.A(reader, "Buttons", new Action<bool>(ReadButtons));
				XmlHelper.A(reader, "Shadows", new Action<bool>(ReadShadows));
				XmlHelper.A(reader, "SSAO", new Action<bool>(ReadSsao));
				XmlHelper.A(reader, "SnapToGrid", new Action<bool>(ReadSnapToGrid));
				XmlHelper.A(reader, "Background", new Action<Color>(ReadBackground));
			}

			private void ReadAxis(bool value)
			{
				axis = value;
			}
			private void ReadGrid(bool value)
			{
				grid = value;
			}
			private void ReadLabels(bool value)
			{
				labels = value;
			}
			private void ReadLinkLabels(bool value)
			{
				linkLabels = value;
			}
			private void ReadNodeLabels(bool value)
			{
				nodeLabels = value;
			}
			private void ReadDynamicLabels(bool value)
			{
				dynamicLabels = value;
			}
			private void ReadBreakpoints(bool value)
			{
				breakpoints = value;
			}
			private void ReadLineArrows(bool value)
			{
				lineArrows = value;
			}
			private void ReadNodes(bool value)
			{
				nodes = value;
			}
			private void ReadQueues(bool value)
			{
				queues = value;
			}
			private void ReadLinks(bool value)
			{
				links = value;
			}
			private void ReadStatusObjects(bool value)
			{
				statusObjects = value;
			}
			private void ReadButtons(bool value)
			{
				buttons = value;
			}
			private void ReadShadows(bool value)
			{
				shadows = value;
			}
			private void ReadSsao(bool value)
			{
				ssao = value;
			}
			private void ReadSnapToGrid(bool value)
			{
				snapToGrid = value;
			}
			private void ReadBackground(Color value)
			{
				background = value;
			}
			internal CameraSettings GetCameraSetup()
			{
				return cameraSetup;
			}
			internal void SetCameraSetup(CameraSettings value)
			{
				cameraSetup = value;
			}
			internal void SetAxis(bool value)
			{
				axis = value;
			}
			internal void SetGrid(bool value)
			{
				grid = value;
			}
			internal void SetLabels(bool value)
			{
				labels = value;
			}
			/// <summary>
			/// Read by SceneView.ReadFromXml when it copies the labels flag into breakpoints.
			/// </summary>
			internal bool GetLabels()
			{
				return labels;
			}
			internal void SetLinkLabels(bool value)
			{
				linkLabels = value;
			}
			internal bool GetLinkLabels()
			{
				return linkLabels;
			}
			internal void SetNodeLabels(bool value)
			{
				nodeLabels = value;
			}
			internal void SetDynamicLabels(bool value)
			{
				dynamicLabels = value;
			}
			internal void SetBreakpoints(bool value)
			{
				breakpoints = value;
			}
			internal void SetLineArrows(bool value)
			{
				lineArrows = value;
			}
			internal void SetNodes(bool value)
			{
				nodes = value;
			}
			internal void SetQueues(bool value)
			{
				queues = value;
			}
			internal void SetLinks(bool value)
			{
				links = value;
			}
			internal void SetStatusObjects(bool value)
			{
				statusObjects = value;
			}
			internal void SetButtons(bool value)
			{
				buttons = value;
			}
			internal void SetShadows(bool value)
			{
				shadows = value;
			}
			internal void SetSsao(bool value)
			{
				ssao = value;
			}
			internal bool GetSnapToGrid()
			{
				return snapToGrid;
			}
			internal void SetSnapToGrid(bool value)
			{
				snapToGrid = value;
			}
		}
	}

	/// <summary>
	/// Checks on the distance display unit a run's settings hold (an index into
	/// GalteZa.LengthUnit).
	/// </summary>
	internal static class UnitTypes
	{
		/// <summary>
		/// True for meters, the scene's own length unit: no scale is needed to show it.
		/// </summary>
		public static bool A(int unit)
		{
			return unit == (int)global::GalteZa.LengthUnit.Meters;
		}
	}
}
