/*
 * Adds interactive editing to a scene view: point collection through a pluggable collection tool,
 * material painting, dragging, rotating and nudging of the selection or of a single handle,
 * stacking, and copy and paste of an XML fragment. Mouse and key events arrive through overridden
 * SceneView hooks, and the collectionTool, isPaintingMaterial and activeHandle fields decide which
 * path each event takes. Finished edits are wrapped in the nested IUndoableAction classes and
 * recorded, and deletions raised by the project are run as an undo command.
 * RaiseDrawingOperationChanged keeps project selection suspended while an operation runs. Copy
 * writes the fragment through ew, which hashes the written text, and hands it to eX. Paste reads
 * the text twice, first into the read context and then into new objects, and passes those objects
 * to a PastedObjectsTool so the next click places them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using App.Adapters;
using App.Adapters2;
using App.ListViews;
using App.Memory;
using App.Model2;
using App.ModelHelper;
using App.Support2;
using App.Tokens;
using Commands;
using Csv;
using Displays;
using Engine;
using Parsing;
using Presentation;
using AldaLix;

namespace App.Drawing
{
	internal abstract class DrawingViewBase : SceneView
	{
		/// <summary>
		/// Reported to state-change handlers: Started when a tool or paint begins, Moving during
		/// drags, and Idle when an operation ends.
		/// </summary>
		public enum DrawState
		{
			Idle,
			Started,
			Moving,
			// No drawing operation, under the name callers use.
			None = Idle,
		}

		/// <summary>
		/// True from the first non-Idle state until the next Idle one; while it is set, project
		/// selection is suspended and IsActive reports true.
		/// </summary>
		private bool operationInProgress = false;
		private Action<DrawState> drawingOperationChanged;
		/// <summary>
		/// The handle being dragged. It is set when a link node is clicked and cleared on mouse up
		/// or when the selection clears; while it is non-null, drags move this handle instead of
		/// the selection.
		/// </summary>
		private ILinkNode activeHandle;
		/// <summary>
		/// The current point collection tool. While it is non-null, mouse downs and moves go to the
		/// drawing path before selection gets them.
		/// </summary>
		private ICollectionTool collectionTool;
		private IConstructionLinesResolver constructionLinesResolver;
		/// <summary>
		/// Created by ApplyConstructionLines the first time a line applies, and disposed whenever
		/// the tool, the handle or the selection is dropped.
		/// </summary>
		private IConstructionLines constructionLines;
		/// <summary>
		/// When true, finishing a collection or a paint keeps the tool or material active for
		/// another run. It is set when the same tool type or material is started again.
		/// </summary>
		private bool keepDrawing;
		/// <summary>
		/// Points passed to the tool since the last finish. CancelCurrentDrawingOperation keeps the
		/// tool after an unforced cancel only while this count is non-zero.
		/// </summary>
		private int collectedPointCount = 0;
		private bool isPaintingMaterial = false;
		private MaterialBase paintMaterial;
		/// <summary>
		/// Set when a paint click ends painting, so the rest of that press doesn't start a drag;
		/// cleared at mouse up.
		/// </summary>
		private bool suppressMove = false;
		/// <summary>
		/// Changed only through SetCurrentHandle, which passes false for the old handle and true
		/// for the new one to the project.
		/// </summary>
		private ILinkNode currentHandle;
		/// <summary>
		/// Whether the last mouse down went to the collection tool; AddLayer returns it.
		/// </summary>
		private bool mouseDownHandledByTool = false;
		/// <summary>
		/// Bottom y of the object last clicked. StackSelection moves the selection by the
		/// difference between the tallest object under it and this value, then stores the new
		/// height.
		/// </summary>
		private double stackBaseHeight;
		/// <summary>
		/// Object whose top-level displays are currently highlighted; it is changed only through
		/// SetHighlightedObject.
		/// </summary>
		private IDisplayContainer highlightedObject;
		/// <summary>
		/// Open undo commands for the current drag. Each is created on the first move that needs it
		/// and recorded on mouse up, or earlier when a handle drag switches between moving and
		/// rotating.
		/// </summary>
		private MoveObjectCommand handleMoveCommand;
		private CompositeCommand selectionMoveCommand;
		private RotateObjectCommand handleRotateCommand;
		/// <summary>
		/// Moves shorter than this between mouse events are ignored and hitPoint stays put, so
		/// small moves add up until together they pass the limit.
		/// </summary>
		private const float MinimumMoveDistance = 0.001f;
		/// <summary>
		/// Step for snapped handle rotation. A rotation of 0.4 gives 0.4 / 0.2618 ≈ 1.53, which
		/// rounds to 2, so the rotation becomes about 0.5236.
		/// </summary>
		private const double RotationSnapAngle = 0.2617993877991494;

		/// <summary>
		/// Passes OnObjectDeleting to the project as the handler for its element-deleting events,
		/// so those deletions are offered to this view.
		/// </summary>
		public DrawingViewBase(ChangeKind project) : base(project)
		{
			this.GetProject().A(new EventHandler<ChangeKind.ElementDeletingEventArgs>(this.OnObjectDeleting));
		}

		private void OnObjectDeleting(object sender, ChangeKind.ElementDeletingEventArgs args)
		{
			// When the view runs the deletion as an undoable command, true is passed back on the
			// event args.
			if (HandleDeletingObject(args.A()))
			{
				args.A(true);
			}
		}

		/// <summary>
		/// With an editor context, runs the deletion as a DeleteObjectCommand so it can be undone,
		/// and returns true. Without a context it returns false and the event args are left
		/// unchanged.
		/// </summary>
		protected virtual bool HandleDeletingObject(IDisplayContainer displayObject)
		{
			if (this.GetEditorContext() != null)
			{
				this.GetEditorContext().g().HUX.Execute(new DeleteObjectCommand(displayObject, this.GetProject()));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Forced drops the collection tool even after points were collected; None keeps the tool
		/// while points remain.
		/// </summary>
		public enum CancelMode
		{
			None = 0,
			Forced = 1,
		}

		/// <summary>
		/// Undoable removal. When the project is an ExternalInfo, it also saves each static
		/// symbol's surface address lists, so Undo can put them back by position.
		/// </summary>
		private class DeleteObjectCommand : IUndoableAction
		{
			private IDisplayContainer displayObject;
			private ChangeKind project;
			private ChangeKind.RemovalState removeState;

			/// <summary>
			/// One list per symbol, in the order the symbols were enumerated at Do time; Undo
			/// matches them by index.
			/// </summary>
			private List<List<SurfaceAddress>> savedSubparts;

			public DeleteObjectCommand(IDisplayContainer displayObject, ChangeKind project)
			{
				this.displayObject = displayObject;
				this.project = project;
			}

			public void Do()
			{
				ExternalInfo info = this.project as ExternalInfo;
				if (info != null)
				{
					// Taken before the removal, so Undo restores the values from before it.
					this.savedSubparts = info.ak().O().Select(symbol => symbol.CA().ToList()).ToList();
				}
				// The state returned by the removal is kept; Undo passes it back to restore the
				// object.
				this.removeState = this.project.B(this.displayObject, ChangeKind.RemoveKind.EFX);
			}

			public void Undo()
			{
				this.project.A(this.displayObject, this.removeState);
				ExternalInfo info = this.project as ExternalInfo;
				if (info != null)
				{
					// Symbols are matched to saved lists by position. Symbols past the saved
					// count, or every symbol when nothing was saved, are left as they are.
					int index = 0;
					foreach (IStaticSymbol current in info.ak().O())
					{
						if (this.savedSubparts != null && index < this.savedSubparts.Count)
						{
							current.A(this.savedSubparts[index]);
						}
						index++;
					}
					if (info.ak().o() != null)
					{
						info.ak().A(info.ak().o());
					}
				}
			}

			public override string ToString()
			{
				return LocalizedStrings.RemoveGraphicObject();
			}
		}

		/// <summary>
		/// Undoable addition of a drawn object. Do adds it with no removal state, and Undo removes
		/// it with the same removal kind that DeleteObjectCommand uses.
		/// </summary>
		private class AddObjectCommand : IUndoableAction
		{
			private IDisplayContainer displayObject;
			private ChangeKind project;

			public AddObjectCommand(IDisplayContainer displayObject, ChangeKind project)
			{
				this.displayObject = displayObject;
				this.project = project;
			}

			public void Do()
			{
				this.project.A(this.displayObject, (ChangeKind.RemovalState)null);
			}

			public void Undo()
			{
				this.project.B(this.displayObject, ChangeKind.RemoveKind.EFX);
			}

			public override string ToString()
			{
				return LocalizedStrings.AddGraphicObject();
			}
		}

		/// <summary>
		/// Holds both the material that painting replaced and the new one, so Do and Undo reapply
		/// one or the other to the same objects and surface.
		/// </summary>
		private class SetMaterialCommand : IUndoableAction
		{
			private IMaterialSetter target;
			private IList<IDisplayContainer> objects;
			private int surfaceId;
			private ObjectHandle oldMaterial;
			private ObjectHandle newMaterial;

			public SetMaterialCommand(IMaterialSetter target, IList<IDisplayContainer> objects, int surfaceId, ObjectHandle oldMaterial, ObjectHandle newMaterial)
			{
				this.target = target;
				this.oldMaterial = oldMaterial;
				this.newMaterial = newMaterial;
				this.objects = objects;
				this.surfaceId = surfaceId;
			}

			public void Do()
			{
				this.target.SetMaterial(this.objects, this.surfaceId, this.newMaterial);
			}

			public void Undo()
			{
				this.target.SetMaterial(this.objects, this.surfaceId, this.oldMaterial);
			}

			public override string ToString()
			{
				return LocalizedStrings.ApplyTexture();
			}
		}

		/// <summary>
		/// Captures the position, plus restore data when the object supports it, at construction.
		/// CaptureEndState must be called after each move so the end state matches the object.
		/// </summary>
		private class MoveObjectCommand : IUndoableAction
		{
			private IPositionedObject movable;
			private IDisplayRestorable restorable;
			private object startData;
			private object endData;
			private Vector3 startPosition;
			private Vector3 endPosition;

			public MoveObjectCommand(IPositionedObject movable)
			{
				this.movable = movable;
				this.startPosition = this.movable.Position;
				this.restorable = this.movable as IDisplayRestorable;
				if (this.restorable != null)
				{
					this.startData = this.restorable.GetRestoreData();
				}
			}

			public void CaptureEndState()
			{
				this.endPosition = this.movable.Position;
				if (this.restorable != null)
				{
					this.endData = this.restorable.GetRestoreData();
				}
			}

			public bool HasMoved()
			{
				// Moves under 0.0001 count as no move; MouseUp uses this to skip recording a
				// selection drag that changed nothing.
				return (this.endPosition - this.startPosition).Length > 0.0001;
			}

			public void Do()
			{
				// When restore data was captured, it is used in place of the position offset.
				if (this.restorable != null && this.endData != null)
				{
					this.restorable.RestoreTo(this.endData);
					return;
				}
				// Offsets by the difference from the current position, so it works wherever the
				// object now is: an object at 3 with an end position of 5 moves by +2.
				this.movable.Offset(this.endPosition - this.movable.Position, SymbolAlignment.CWv);
			}

			public void Undo()
			{
				if (this.restorable != null && this.startData != null)
				{
					this.restorable.RestoreTo(this.startData);
					return;
				}
				this.movable.Offset(this.startPosition - this.movable.Position, SymbolAlignment.CWv);
			}

			public override string ToString()
			{
				if (this.movable is ILinkNode)
				{
					return LocalizedStrings.MoveHandle();
				}
				return LocalizedStrings.MoveObject();
			}
		}

		/// <summary>
		/// Records the rotation, plus the rotation-effects handle when the object is an
		/// IRotationHandle, before and after a rotate drag. CaptureEndRotation must be called after
		/// each rotate step.
		/// </summary>
		private class RotateObjectCommand : IUndoableAction
		{
			private IRotatable rotatable;
			private IRotationHandle rotationHandle;
			private double startRotation;
			private object startEffects;
			private double endRotation;
			private object endEffects;

			public RotateObjectCommand(IRotatable rotatable)
			{
				this.rotatable = rotatable;
				this.rotationHandle = (this.rotatable as IRotationHandle);
				this.startRotation = rotatable.Rotation;
				if (this.rotationHandle != null)
				{
					this.startEffects = this.rotationHandle.RotationEffectsHandle;
				}
			}

			public void CaptureEndRotation()
			{
				this.endRotation = this.rotatable.Rotation;
				if (this.rotationHandle != null)
				{
					this.endEffects = this.rotationHandle.RotationEffectsHandle;
				}
			}

			public void Do()
			{
				this.rotatable.Rotation = this.endRotation;
				if (this.rotationHandle != null)
				{
					this.rotationHandle.RotationEffectsHandle = this.endEffects;
				}
			}

			public void Undo()
			{
				this.rotatable.Rotation = this.startRotation;
				if (this.rotationHandle != null)
				{
					this.rotationHandle.RotationEffectsHandle = this.startEffects;
				}
			}

			public override string ToString()
			{
				return LocalizedStrings.ActionRotateObject();
			}
		}

		/// <summary>
		/// Collection tool for freshly pasted objects. Mouse moves slide the objects so their
		/// combined box is centred under the cursor in x and z, a click selects them and completes
		/// the tool, and finishing or cancelling deletes them.
		/// </summary>
		private class PastedObjectsTool : ICollectionTool
		{
			private IDisplayContainer[] pastedObjects;
			private ChangeKind project;
			private EventHandler completed;

			/// <summary>
			/// Creates a new collector that wraps the provided objects.
			/// </summary>
			public PastedObjectsTool(IDisplayContainer[] pastedObjects, ChangeKind project)
			{
				this.pastedObjects = pastedObjects;
				this.project = project;
			}

			/// <summary>
			/// Moves the objects to the click point, replaces the selection with them and raises
			/// completed. It returns them as the target set, so HandleDrawingClick records a
			/// command for each one; an empty array gives TargetSet.Cwi.
			/// </summary>
			public TargetSet CollectPoint(Vector3 point, IDisplayContainer target, IConstructionHost host)
			{
				this.AdjustLastPoint(point, host);

				this.project.ClearSelection();
				foreach (IDisplayContainer displayObject in this.pastedObjects)
				{
					this.project.AddToSelection((IPositionedObject)displayObject);
				}
				this.RaiseCompleted();

				if (this.pastedObjects.Length > 0)
				{
					return TargetSet.A(this.pastedObjects);
				}
				return TargetSet.Cwi;
			}

			/// <summary>
			/// Works out the combined bounding box of all pasted objects, then shifts them all by
			/// one shared horizontal offset.
			/// </summary>
			public void AdjustLastPoint(Vector3 point, IConstructionHost host)
			{
				// Get the bounding box of all of the objects
				AxisAlignedBox axisAlignedBox = null;
				foreach (IDisplayContainer displayObject in this.pastedObjects)
				{
					if (axisAlignedBox == null)
					{
						axisAlignedBox = displayObject.BoundingBox;
					}
					else
					{
						axisAlignedBox.Merge(displayObject.BoundingBox);
					}
				}

				// With no pasted objects there is no box, and nothing moves.
				if (axisAlignedBox == null)
				{
					return;
				}

				// Only the horizontal offset is applied. With a box centre of (2, 1, 3) and a
				// point of (5, 0, 7), each object moves by (3, 0, 4) and keeps its height.
				Vector3 vector = point - axisAlignedBox.Center;
				vector.y = 0;

				foreach (IDisplayContainer displayObject in this.pastedObjects)
				{
					displayObject.Offset(vector, SymbolAlignment.CWv);
				}
			}

			/// <summary>
			/// Finishing without a placing click discards the paste: CancelCollection deletes the
			/// objects before OptionalTarget.CwL is returned.
			/// </summary>
			public OptionalTarget FinishCollection(ChangeKind project, Vector3 point)
			{
				this.CancelCollection();
				return OptionalTarget.CwL;
			}

			public void CancelCollection()
			{
				foreach (IDisplayContainer displayObject in this.pastedObjects)
				{
					displayObject.Delete(this.project);
				}
				this.RaiseCompleted();
			}

			/// <summary>
			/// Uses a compare-exchange loop that retries when another thread replaced the delegate
			/// between the read and the swap, so a concurrent add or remove is not lost.
			/// </summary>
			public void AddCompletedHandler(EventHandler value)
			{
				EventHandler eventHandler = this.completed;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completed, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}

			/// <summary>
			/// Same retry loop as AddCompletedHandler, using Delegate.Remove.
			/// </summary>
			public void RemoveCompletedHandler(EventHandler value)
			{
				EventHandler eventHandler = this.completed;
				EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completed, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}

			/// <summary>
			/// Raised both by a placing click and by a cancel, so the handler that FinishPaste adds
			/// runs either way.
			/// </summary>
			private void RaiseCompleted()
			{
				if (this.completed != null)
				{
					this.completed(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Reuse lets a tool of the same type as the current one keep the current tool and set
		/// keepDrawing. Default always replaces the current tool.
		/// </summary>
		protected enum StartMode
		{
			Default,
			Reuse,
		}

		private bool CanMoveObject(IPositionedObject movable)
		{
			return this.CanMoveUnderSelectionSet(movable, this.Project.GetSelection());
		}

		private bool CanCopyObject(IPositionedObject movable)
		{
			// Only XML-persistable objects can be copied, and the project makes the final
			// decision.
			return movable is IXmlPersistable && this.GetProject().CanCopy(movable as IXmlPersistable);
		}

		private bool CanCutObject(IPositionedObject movable)
		{
			return movable is IXmlPersistable && this.GetProject().CanCut(movable as IXmlPersistable);
		}

		/// <summary>
		/// Handlers receive each state passed to RaiseDrawingOperationChanged, after selection
		/// suspension has been updated.
		/// </summary>
		public void AddStateChangedHandler(Action<DrawState> value)
		{
			this.drawingOperationChanged = (Action<DrawState>)Delegate.Combine(this.drawingOperationChanged, value);
		}

		public void RemoveStateChangedHandler(Action<DrawState> value)
		{
			this.drawingOperationChanged = (Action<DrawState>)Delegate.Remove(this.drawingOperationChanged, value);
		}

		/// <summary>
		/// Suspends project selection on the first non-Idle state and resumes it on the next Idle.
		/// Repeated Started or Moving states, and repeated Idle states, do nothing, so each suspend
		/// is paired with exactly one resume.
		/// </summary>
		private void UpdateOperationState(DrawState state)
		{
			if (state != DrawState.Idle && !this.operationInProgress)
			{
				this.operationInProgress = true;
				this.GetProject().SuspendSelection();
				return;
			}
			if (state == DrawState.Idle && this.operationInProgress)
			{
				this.operationInProgress = false;
				this.GetProject().ResumeSelection();
			}
		}

		public override bool IsActive()
		{
			return this.operationInProgress || base.IsActive();
		}

		/// <summary>
		/// Suspension is updated before handlers are notified, so handlers already see the new
		/// IsActive value.
		/// </summary>
		private void RaiseDrawingOperationChanged(DrawState state)
		{
			this.UpdateOperationState(state);
			if (this.drawingOperationChanged != null)
			{
				this.drawingOperationChanged(state);
			}
		}

		/// <summary>
		/// Returns the handle set through SetCurrentHandle; while it is set, the nudge keys move it
		/// instead of the selection.
		/// </summary>
		protected ILinkNode RenameLayer()
		{
			return this.currentHandle;
		}

		/// <summary>
		/// Does nothing when the handle is unchanged. Otherwise the old handle gets false and the
		/// new one true, and either call is skipped for null.
		/// </summary>
		protected void SetCurrentHandle(ILinkNode handle)
		{
			if (this.currentHandle != handle)
			{
				if (this.currentHandle != null)
				{
					this.Project.A(this.currentHandle, false);
				}
				this.currentHandle = handle;
				if (this.currentHandle != null)
				{
					this.Project.A(this.currentHandle, true);
				}
			}
		}

		/// <summary>
		/// Tools that don't implement ISnapSettings snap by default, and with no tool the null
		/// check also gives true.
		/// </summary>
		private bool ShouldSnapPoints()
		{
			return (this.collectionTool as ISnapSettings)?.SnapPointCollection ?? true;
		}

		public bool AddLayer()
		{
			return this.mouseDownHandledByTool;
		}

		/// <summary>
		/// Sets keepDrawing, which decides whether the tool or paint material stays active after it
		/// finishes.
		/// </summary>
		protected void SetAxisVisible(bool value)
		{
			this.keepDrawing = value;
		}

		/// <summary>
		/// Returns the display container hit by the ray, or null when there is no hit tester, no
		/// hit, or the hit isn't a container. Tools with the Option1 specialization ask the hit
		/// test to include snap points.
		/// </summary>
		private IDisplayContainer HitTestObject(Ray ray, IConstructionHost host)
		{
			IDisplayContainer result = null;
			if (this.GetProject().Htr != null)
			{
				IDrawingElement element;
				bool searchSnapPoints = false;
				if (this.collectionTool is IPlacementValidator && (this.collectionTool as IPlacementValidator).Specialization == ConstructionSpecialization.Option1)
				{
					searchSnapPoints = true;
				}
				element = this.GetProject().Htr.HitTest(new RayHit(ray, host, searchSnapPoints)).CWQ;
				if (element != null)
				{
					result = (element.Object as IDisplayContainer);
				}
			}
			return result;
		}

		/// <summary>
		/// Subclasses can return a different command or null. A null command is skipped, so nothing
		/// is recorded for that object.
		/// </summary>
		protected virtual IUndoableAction CommandForDrawing(IDisplayContainer displayObject)
		{
			return new AddObjectCommand(displayObject, this.Project);
		}

		/// <summary>
		/// Returns an empty pair unless there is a resolver and either no tool or a tool that
		/// allows construction lines. Tools that don't implement IConstructionSource allow them.
		/// </summary>
		private OptionalVectorPair GetConstructionLines(Vector3 point, IConstructionHost host)
		{
			OptionalVectorPair result;
			result = default(OptionalVectorPair);
			if (this.constructionLinesResolver != null)
			{
				if (this.collectionTool == null || ((this.collectionTool as IConstructionSource)?.ShouldUseConstructionLines ?? true))
				{
					result = this.constructionLinesResolver.GetConstructionLinesFor(point, host);
				}
			}
			return result;
		}

		/// <summary>
		/// Takes x from the first line and z from the second and keeps y. For a point of (1.2, 0,
		/// 3.4) with only an x line at x = 1.0, it returns (1.0, 0, 3.4).
		/// </summary>
		private Vector3 ApplyConstructionLines(Vector3 point, OptionalVectorPair lines, IConstructionHost host)
		{
			Vector3? xLine = lines.A();
			if (xLine.HasValue)
			{
				point.x = xLine.Value.x;
			}

			Vector3? zLine = lines.a();
			if (zLine.HasValue)
			{
				point.z = zLine.Value.z;
			}

			// The line display is created the first time either line is present and is then kept,
			// so later calls update it with false flags when no line applies.
			if (this.constructionLines == null && (xLine.HasValue || zLine.HasValue))
			{
				this.constructionLines = host.CreateConstructionLines();
			}
			if (this.constructionLines != null)
			{
				this.constructionLines.SetXLine(xLine.HasValue, point, xLine ?? Vector3.ZERO);
				this.constructionLines.SetZLine(zLine.HasValue, point, zLine ?? Vector3.ZERO);
			}
			return point;
		}

		// Handles making defining finalizing whatever the OM needs. Returns true if we should consume the mouse down.
		protected bool HandleDrawingClick(Ray ray, SceneView.SelectionModifiers modifiers, IConstructionHost host)
		{
			bool result = true;
			bool finished = false;
			// Clicks are projected onto the ground plane y = 0. When the ray misses that plane, an
			// Additive click does nothing but is still consumed.
			Pair<bool, double> pair = ray.Intersects(new Plane(Vector3.UNIT_Y, 0.0));
			if ((modifiers & SceneView.SelectionModifiers.Additive) != 0)
			{
				if (pair.first)
				{
					Vector3 vector = ray.GetPoint(pair.second);
					IDisplayContainer hitObject;
					// Snapping runs in a fixed order: construction lines are found from the
					// unsnapped point, then the point snaps to the grid, then any line coordinate
					// overrides the snapped x or z.
					if (this.GetObjectDisplayEnabled() && host != null && this.ShouldSnapPoints())
					{
						OptionalVectorPair lines = this.GetConstructionLines(vector, host);
						vector = host.SnapToGridRequest(vector);
						vector = this.ApplyConstructionLines(vector, lines, host);
					}
					hitObject = this.HitTestObject(ray, host);
					// The count rises before the tool is called; a finished collection resets it
					// to zero further down.
					this.collectedPointCount++;
					if (this.collectionTool != null)
					{
						TargetSet targets = this.collectionTool.CollectPoint(vector, hitObject, host);
						if (targets.a())
						{
							if (targets.A() != null && this.GetEditorContext() != null)
							{
								// Each returned object becomes one command from CommandForDrawing.
								// A single command is recorded on its own, several are wrapped in
								// one CompositeCommand so they form one record, and none records
								// nothing.
								List<IUndoableAction> list = new List<IUndoableAction>();
								foreach (IDisplayContainer current in targets.A())
								{
									IUndoableAction item = this.CommandForDrawing(current);
									if (item != null)
									{
										list.Add(item);
									}
								}
								if (list.Count == 1)
								{
									this.GetEditorContext().g().HUX.Record(list[0], null, null);
								}
								else if (list.Count > 1)
								{
									this.GetEditorContext().g().HUX.Record(new CompositeCommand(list, null), null, null);
								}

								this.MarkViewChanged();
							}

							finished = true;
							if (targets.B())
							{
								result = false;
							}
						}
					}
				}
			}
			else if ((modifiers & SceneView.SelectionModifiers.Toggle) != 0)
			{
				// A Toggle click with no tool just ends drawing and lets the click through to
				// selection.
				if (this.collectionTool == null)
				{
					this.keepDrawing = false;
					result = false;
				}
				else
				{
					Vector3 vector = ray.GetPoint(pair.second);
					OptionalTarget target;
					if (this.GetObjectDisplayEnabled() && host != null && this.ShouldSnapPoints())
					{
						OptionalVectorPair lines = this.GetConstructionLines(vector, host);
						vector = host.SnapToGridRequest(vector);
						vector = this.ApplyConstructionLines(vector, lines, host);
					}
					// Finishes the collection at the snapped point; the returned target decides
					// whether drawing ends or a drawn object is recorded.
					target = this.collectionTool.FinishCollection(this.GetProject(), vector);
					if (target.a())
					{
						this.keepDrawing = false;
						result = false;
					}
					else
					{
						if (target.A() && target.B() != null && this.GetEditorContext() != null)
						{
							IUndoableAction value = this.CommandForDrawing(target.B());
							if (value != null)
							{
								this.GetEditorContext().g().HUX.Record(value, null, null);
							}
						}
					}
				}
				this.MarkViewChanged();
				finished = true;
			}
			// After any finish, the point count resets and hitPoint moves to the click; later
			// drags measure their offsets from that point.
			if (finished)
			{
				this.collectedPointCount = 0;
				this.hitPoint = ray.GetPoint(pair.second);
				// Unless keepDrawing was set, the tool, resolver and line display are all released
				// and Idle is raised, which resumes selection.
				if (!this.keepDrawing)
				{
					this.collectionTool = null;
					this.constructionLinesResolver = null;
					if (this.constructionLines != null)
					{
						this.constructionLines.Dispose();
						this.constructionLines = null;
					}
					this.SetHighlightedObject(null);
					this.RaiseDrawingOperationChanged(DrawState.Idle);
					this.MarkViewChanged();
				}
			}
			return result;
		}

		/// <summary>
		/// Sends a mouse down, before normal selection, to the collection tool first and then to
		/// painting. Returning true consumes the click.
		/// </summary>
		protected override bool HandleMouseDownBeforeSelection(Ray ray, SceneView.SelectionModifiers modifiers, IConstructionHost host)
		{
			this.mouseDownHandledByTool = false;
			if (this.collectionTool != null)
			{
				this.mouseDownHandledByTool = true;
				return this.HandleDrawingClick(ray, modifiers, host);
			}
			else if (this.isPaintingMaterial)
			{
				// An Additive click paints the surface under the ray. Only hits that report a
				// surface id other than -1 and land on an IMaterialSetter are painted.
				if ((modifiers & SceneView.SelectionModifiers.Additive) != 0)
				{
					if (this.GetProject().Htr != null)
					{
						DisplayPlacement placement = this.GetProject().Htr.HitTest(new RayHit(ray, host));
						if (placement.CWQ != null && placement.CWr != -1)
						{
							IMaterialSetter materialTarget = placement.CWQ.Object as IMaterialSetter;
							if (materialTarget != null)
							{
								List<IDisplayContainer> list = null;
								// A subpart list is built only when the project returns a non-null
								// value for the hit object and the placement lists elements;
								// otherwise list stays null and null is what the setter receives.
								if (this.Project.G(placement.CWQ.Object as IDisplayContainer) != null && placement.CWq != null)
								{
									list = new List<IDisplayContainer>();
									foreach (IDrawingElement current in placement.CWq)
									{
										IDisplayContainer item = current.Object as IDisplayContainer;
										if (item != null)
										{
											list.Add(item);
										}
									}
								}
								if (list != null)
								{
									list.RemoveAll(item => item == null);
								}
								SurfaceAddress address = new SurfaceAddress
								{
									Subparts = list,
									SurfaceId = placement.CWr,
									Decorator = this.paintMaterial
								};
								// Subclasses can veto the paint through NotifyApplyMaterial. Even
								// after a veto, painting still ends below unless keepDrawing is
								// set.
								if (this.NotifyApplyMaterial(materialTarget, address))
								{
									// SetMaterial returns the replaced material, and a
									// SetMaterialCommand is recorded only when there is one and an
									// editor context exists.
									ObjectHandle? previousMaterial = materialTarget.SetMaterial(list, placement.CWr, (ObjectHandle)this.paintMaterial);
									if (this.GetEditorContext() != null && previousMaterial.HasValue)
									{
										this.GetEditorContext().g().HUX.Record(new SetMaterialCommand(materialTarget, list, placement.CWr, previousMaterial.Value, (ObjectHandle)this.paintMaterial), null, null);
									}
								}
								if (!this.keepDrawing)
								{
									this.paintMaterial = null;
									this.isPaintingMaterial = false;
									// suppressMove makes MouseMove ignore the rest of this press,
									// so ending the paint doesn't turn into a drag.
									this.suppressMove = true;
									this.RaiseDrawingOperationChanged(DrawState.Idle);
								}
								this.MarkViewChanged();
							}
						}
					}
					// While painting, Additive clicks are always consumed, whether they hit or
					// miss.
					return true;
				}
				else if ((modifiers & SceneView.SelectionModifiers.Toggle) != 0)
				{
					// Toggle ends painting and clears keepDrawing, but the method returns false,
					// so the click still reaches selection.
					this.paintMaterial = null;
					this.isPaintingMaterial = false;
					this.suppressMove = true;
					this.keepDrawing = false;
					this.MarkViewChanged();
					this.RaiseDrawingOperationChanged(DrawState.Idle);
				}
			}
			return false;
		}

		protected virtual bool NotifyApplyMaterial(IMaterialSetter target, SurfaceAddress address)
		{
			return true;
		}

		/// <summary>
		/// Clicking a link node makes it the active handle and drops any leftover move or rotate
		/// commands, so the next drag starts new ones. It also takes a construction-line resolver
		/// from the node's referenced object when that object provides one.
		/// </summary>
		protected override bool OnBeforeSelectingObject(IPositionedObject selected, SceneView.SelectionModifiers modifiers)
		{
			if (selected is ILinkNode)
			{
				this.activeHandle = (ILinkNode)selected;
				this.SetCurrentHandle(this.activeHandle);
				this.handleMoveCommand = null;
				this.handleRotateCommand = null;
				IHandleConstructionProvider provider = this.activeHandle.ReferencedNode as IHandleConstructionProvider;
				if (provider != null)
				{
					this.constructionLinesResolver = provider.CreateProviderForHandles();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Releases the handle and all construction-line state, disposing the line display if it
		/// exists.
		/// </summary>
		protected override void OnSelectionCleared()
		{
			this.activeHandle = null;
			this.SetCurrentHandle(null);
			this.constructionLinesResolver = null;
			if (this.constructionLines != null)
			{
				this.constructionLines.Dispose();
				this.constructionLines = null;
			}
		}

		/// <summary>
		/// Hook for subclasses. MouseMove tries it last, after drawing and dragging have declined
		/// the move.
		/// </summary>
		protected virtual bool HandleMouseMove(Ray ray, SceneView.SelectionModifiers modifiers, IConstructionHost host)
		{
			return false;
		}

		/// <summary>
		/// Records the clicked object's bottom y as the base for stacking. A click on nothing, or
		/// on an object without a box, resets the base to 0.
		/// </summary>
		protected override void OnObjectClicked(Vector3 point, IDrawingElement element)
		{
			this.stackBaseHeight = 0.0;
			if (element != null)
			{
				IDisplayContainer displayObject = element.Object as IDisplayContainer;
				if (displayObject != null && displayObject.BoundingBox != null)
				{
					this.stackBaseHeight = displayObject.BoundingBox.Minimum.y;
				}
			}
			base.OnObjectClicked(point, element);
		}

		/// <summary>
		/// Turns off the highlight on the old object's top-level displays before turning it on for
		/// the new one. Passing null only clears the highlight, and passing the current object does
		/// nothing.
		/// </summary>
		private void SetHighlightedObject(IDisplayContainer displayObject)
		{
			if (this.highlightedObject != displayObject)
			{
				IDisplayInstance instance = this.Project.G(this.highlightedObject);
				if (instance != null)
				{
					foreach (IHighlightable current in instance.TopLevelDisplays.OfType<IHighlightable>())
					{
						current.SetHilighted(false);
					}
				}
				this.highlightedObject = displayObject;
				instance = this.Project.G(this.highlightedObject);
				if (instance != null)
				{
					foreach (IHighlightable current in instance.TopLevelDisplays.OfType<IHighlightable>())
					{
						current.SetHilighted(true);
					}
				}
			}
		}

		/// <summary>
		/// While a tool is active, projects the ray onto y = 0, snaps the point as a click would,
		/// and lets the tool preview it. Returns true when the ground plane was hit, so MouseMove
		/// stops there.
		/// </summary>
		protected bool HandleDrawingMove(Ray ray, SceneView.SelectionModifiers modifiers, IConstructionHost host)
		{
			if (this.collectionTool != null)
			{
				Pair<bool, double> pair = ray.Intersects(new Plane(Vector3.UNIT_Y, 0.0));
				if (pair.first)
				{
					Vector3 vector = ray.GetPoint(pair.second);
					if (this.GetObjectDisplayEnabled() && host != null && this.ShouldSnapPoints())
					{
						OptionalVectorPair lines = this.GetConstructionLines(vector, host);
						vector = host.SnapToGridRequest(vector);
						vector = this.ApplyConstructionLines(vector, lines, host);
						IPlacementValidator snapValidator = this.collectionTool as IPlacementValidator;
						// For Option1 tools, the position of an object under the cursor replaces
						// the snapped point, and the construction lines are reset with false flags
						// because the point now comes from that object.
						if (snapValidator != null && snapValidator.Specialization == ConstructionSpecialization.Option1)
						{
							Vector3? snapPoint = (this.GetProject().Htr.HitTest(new RayHit(ray, host, true)).CWQ?.Object as IDisplayContainer)?.Position;
							vector = snapPoint ?? vector;
							if (snapPoint.HasValue && this.constructionLines != null)
							{
								this.constructionLines.SetXLine(false, Vector3.ZERO, Vector3.ZERO);
								this.constructionLines.SetZLine(false, Vector3.ZERO, Vector3.ZERO);
							}
						}
					}
					this.collectionTool.AdjustLastPoint(vector, host);
					// For tools that validate placement, the object under the cursor is
					// highlighted when the tool accepts it, and nothing is highlighted otherwise.
					IPlacementValidator validator = this.collectionTool as IPlacementValidator;
					if (validator != null)
					{
						IDisplayContainer hitObject = this.HitTestObject(ray, host);
						if (validator.IsValidObject(hitObject))
						{
							this.SetHighlightedObject(hitObject);
						}
						else
						{
							this.SetHighlightedObject(null);
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Locked objects and objects on locked layers never move. Otherwise an ISelectionMoveRule
		/// object decides based on the whole selection, and any other object may move.
		/// </summary>
		protected virtual bool CanMoveUnderSelectionSet(IPositionedObject movable, AgentPopulations.SelectionSet selection)
		{
			ILockable lockable = movable as ILockable;
			if (lockable != null && lockable.EditsLocked)
			{
				return false;
			}
			IDisplayContainer displayObject = movable as IDisplayContainer;
			if (displayObject != null && this.Project.IsOnLockedLayer(displayObject))
			{
				return false;
			}
			bool result = true;
			ISelectionMoveRule rule = movable as ISelectionMoveRule;
			if (rule != null)
			{
				result = rule.CanMoveUnderSelectionSet(selection);
			}
			return result;
		}

		/// <summary>
		/// Modifiers must match exactly: Additive with Extended is a vertical drag, adding
		/// Exclusive makes it a stacking drag, and Additive with Exclusive alone is a rotate drag.
		/// </summary>
		private bool IsVerticalMove(SceneView.SelectionModifiers modifiers)
		{
			return modifiers == (SceneView.SelectionModifiers.Additive | SceneView.SelectionModifiers.Extended);
		}

		private bool IsStackingMove(SceneView.SelectionModifiers modifiers)
		{
			return modifiers == ((SceneView.SelectionModifiers.Exclusive | SceneView.SelectionModifiers.Additive) | SceneView.SelectionModifiers.Extended);
		}

		private bool IsRotateMove(SceneView.SelectionModifiers modifiers)
		{
			return modifiers == (SceneView.SelectionModifiers.Additive | SceneView.SelectionModifiers.Exclusive);
		}

		/// <summary>
		/// Checks whether the element belongs to the associated object's own top-level displays, or
		/// to those of any nested child display, including the agent displays of children that
		/// provide them. StackSelection uses this so the selection isn't stacked on parts of its
		/// own objects.
		/// </summary>
		private bool IsAssociatedDisplay(IAssociatedObjects associated, IDrawingElement element)
		{
			if (associated != null)
			{
				IDisplayInstance instance = this.GetProject().G(associated as IDisplayContainer);
				if (instance == null)
				{
					return false;
				}
				if (instance.TopLevelDisplays.Contains(element))
				{
					return true;
				}
				foreach (IDisplayInstance current in SequenceHelper.A<IDisplayInstance>(instance.ChildDisplays, child => child.ChildDisplays))
				{
					if (current.TopLevelDisplays.Contains(element))
					{
						return true;
					}
					IDisplayAgentSource agentSource = current as IDisplayAgentSource;
					if (agentSource != null && agentSource.AgentsDisplays.Contains(element))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The base view gets the move first, then an active tool, then a drag of the handle or
		/// selection, and last the subclass hook. The first one that returns true ends the chain.
		/// </summary>
		public override bool MouseMove(Ray ray, SceneView.SelectionModifiers modifiers, IConstructionHost host)
		{
			if (base.MouseMove(ray, modifiers, host))
			{
				return true;
			}

			if (this.HandleDrawingMove(ray, modifiers, host))
			{
				return true;
			}
			if (!this.isPaintingMaterial && !this.suppressMove && (modifiers & SceneView.SelectionModifiers.Additive) != 0)
			{
				// A drag applies when no handle is active and the selection isn't empty, or when
				// the project's check on the active handle passes.
				if ((this.activeHandle == null && !this.Project.GetSelection().IsEmpty()) || this.Project.A(this.activeHandle))
				{
					// Ordinary drags move in the horizontal plane at the height of the last hit
					// point.
					Pair<bool, double> pair = ray.Intersects(new Plane(Vector3.UNIT_Y, this.hitPoint.y));
					// Vertical drags need either no view control or a view control whose
					// orientation isn't the default.
					bool vertical = this.IsVerticalMove(modifiers) && (this.GetViewControl() == null || this.GetViewControl().Orientation != default);
					if (vertical)
					{
						// The vertical plane passes through the hit point, and its normal is the
						// ray direction with y dropped and negated, so the plane faces the viewer
						// horizontally.
						pair = ray.Intersects(new Plane(new Vector3(-ray.Direction.x, 0.0, -ray.Direction.z), this.hitPoint));
					}
					if (pair.first)
					{
						Vector3 vector = ray.GetPoint(pair.second);
						Vector3 offset = vector - this.hitPoint;
						// Offsets under MinimumMoveDistance leave hitPoint unchanged but still
						// consume the move.
						if (offset.Length >= MinimumMoveDistance)
						{
							// Vertical drags keep only y and flat drags keep only x and z: a raw
							// offset of (0.3, 0.2, 0.1) becomes (0, 0.2, 0) or (0.3, 0, 0.1).
							if (vertical)
							{
								offset.x = 0.0;
								offset.z = 0.0;
							}
							else
							{
								offset.y = 0.0;
							}
							if (this.activeHandle != null)
							{
								this.MoveHandle(modifiers, host, vertical, offset, ref vector);
							}
							else if (this.Project.GetSelection().HasItems())
							{
								this.MoveSelection(modifiers, host, vertical, offset, ref vector);
							}
							else
							{
								// With no handle and nothing selected there is nothing to move, so
								// the method returns false at once without trying the subclass
								// hook.
								return false;
							}
							// The next move measures from the point the mover reported, which may
							// be snapped.
							this.hitPoint = vector;
						}
						return true;
					}
				}
			}

			if (this.HandleMouseMove(ray, modifiers, host))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Makes one MoveObjectCommand per movable selected object, capturing start states. It must
		/// be called before the selection is offset.
		/// </summary>
		private CompositeCommand CreateSelectionMoveCommand()
		{
			List<IUndoableAction> commands = new List<IUndoableAction>();
			this.Project.GetSelection().ForEach(movable =>
			{
				if (this.CanMoveUnderSelectionSet(movable, this.Project.GetSelection()))
				{
					commands.Add(new MoveObjectCommand(movable));
				}
			});
			return new CompositeCommand(commands, null);
		}

		/// <summary>
		/// Moves each movable selected object, then captures end states on every command. The
		/// command must come from CreateSelectionMoveCommand, because each entry is cast to
		/// MoveObjectCommand.
		/// </summary>
		private void OffsetSelection(Vector3 offset, CompositeCommand command)
		{
			this.Project.GetSelection().ForEach(movable =>
			{
				if (this.CanMoveUnderSelectionSet(movable, this.Project.GetSelection()))
				{
					movable.Offset(offset, SymbolAlignment.CWv);
				}
			});
			command.ForEachCommand(item => (item as MoveObjectCommand).CaptureEndState());
		}

		/// <summary>
		/// Does nothing when the project says the selection can't be moved. The composite command
		/// is made on the first move of a drag and reused for the rest, so one record covers the
		/// whole drag.
		/// </summary>
		private void MoveSelection(SceneView.SelectionModifiers modifiers, IConstructionHost host, bool vertical, Vector3 offset, ref Vector3 newHitPoint)
		{
			if (!this.Project.SelectedObjectsCanBeMoved)
			{
				return;
			}
			this.RaiseDrawingOperationChanged(DrawState.Moving);
			if (this.selectionMoveCommand == null)
			{
				this.selectionMoveCommand = this.CreateSelectionMoveCommand();
			}

			if (this.GetObjectDisplayEnabled() && !vertical)
			{
				// Find some object to snap
				IPositionedObject obj = this.Project.GetSelection().GetItems().OfType<IPositionedObject>().Where(this.CanMoveObject).FirstOrDefault();
				if (obj != null)
				{
					newHitPoint = this.SnapOffset(obj, host, ref offset);
				}
			}
			this.OffsetSelection(offset, this.selectionMoveCommand);

			// Stack along the y axis.
			if (this.IsStackingMove(modifiers) && !vertical)
			{
				this.StackSelection();
			}
		}

		/// <summary>
		/// Rewrites offset so the object lands on a snapped point, and returns hitPoint plus that
		/// offset. A position of (1, 0, 1) with an offset of (0.45, 0, 0) on a 0.5 grid snaps to x
		/// = 1.5, giving an offset of (0.5, 0, 0). With no host, the offset is unchanged.
		/// </summary>
		private Vector3 SnapOffset(IPositionedObject movable, IConstructionHost host, ref Vector3 offset)
		{
			if (host != null)
			{
				var vector = movable.Position + offset;
				OptionalVectorPair lines = this.GetConstructionLines(vector, host);
				vector = host.SnapToGridRequest(vector);
				vector = this.ApplyConstructionLines(vector, lines, host);
				offset = vector - movable.Position;
			}
			return offset + this.hitPoint;
		}

		/// <summary>
		/// Finds the tallest unselected object under the selection's footprint and moves the
		/// selection up or down so its base sits at that height.
		/// </summary>
		private void StackSelection()
		{
			AxisAlignedBox stackingBox = null;
			this.Project.GetSelection().ForEach(movable =>
			{
				IDisplayContainer displayObject = movable as IDisplayContainer;
				if (displayObject != null)
				{
					IStackingBounds stackingBounds = displayObject as IStackingBounds;
					if (stackingBounds == null || stackingBounds.IncludeBoundingBoxForStacking)
					{
						AxisAlignedBox box = displayObject.BoundingBox;
						// Each footprint is stretched from y 0 to 10000, so the region test finds
						// everything standing in that column.
						AxisAlignedBox column = new AxisAlignedBox(new Vector3(box.Minimum.x, 0.0, box.Minimum.z), new Vector3(box.Maximum.x, 10000.0, box.Maximum.z));
						if (stackingBox == null)
						{
							stackingBox = column;
						}
						else
						{
							stackingBox.Merge(column);
						}
					}
				}
			});
			DisplayWrapper[] hitObjects = null;
			if (stackingBox != null)
			{
				hitObjects = this.Project.Htr.RegionHitTest(new BoundsWrapper(stackingBox));
			}
			if (hitObjects == null)
			{
				return;
			}
			double maxStackHeight = 0.0;
			for (int index = 0; index < hitObjects.Length; index++)
			{
				IDrawingElement hitElement = hitObjects[index].Element;
				IDisplayContainer hitObject = hitElement.Object as IDisplayContainer;
				bool canStack = false;
				// Selected objects, objects that opt out of stacking bounds, and displays that
				// belong to selected objects are all skipped.
				if (hitObject != null && !this.Project.GetSelection().A((IPositionedObject)hitObject))
				{
					canStack = true;
				}
				if (canStack)
				{
					IStackingBounds stackingBounds = hitObject as IStackingBounds;
					if (stackingBounds != null && !stackingBounds.IncludeBoundingBoxForStacking)
					{
						canStack = false;
					}
				}
				if (canStack)
				{
					this.Project.GetSelection().ForEach(movable =>
					{
						IAssociatedObjects associated = movable as IAssociatedObjects;
						if (associated != null && this.IsAssociatedDisplay(associated, hitElement))
						{
							canStack = false;
						}
					});
				}
				if (canStack && hitObject != null && !hitObject.BoundingBox.IsNull)
				{
					// With no candidate underneath, the height stays 0 and the selection drops to
					// the ground.
					maxStackHeight = Math.Max(hitObject.BoundingBox.Maximum.y, maxStackHeight);
				}
			}
			// The shift is the difference in heights: a base of 1.0 and a tallest top of 2.5 lift
			// the selection by 1.5. The hit point keeps its height above the base, so 1.3 becomes
			// 2.8.
			if (maxStackHeight != this.stackBaseHeight)
			{
				this.Project.GetSelection().ForEach(movable =>
				{
					if (this.CanMoveUnderSelectionSet(movable, this.Project.GetSelection()))
					{
						movable.Offset(new Vector3(0.0, maxStackHeight - this.stackBaseHeight, 0.0), SymbolAlignment.CWv);
					}
				});
				// End states are captured again because the stacking offset comes after the
				// capture in OffsetSelection.
				this.selectionMoveCommand.ForEachCommand(item => (item as MoveObjectCommand).CaptureEndState());
				double num = this.hitPoint.y - this.stackBaseHeight;
				this.stackBaseHeight = maxStackHeight;
				this.hitPoint.y = this.stackBaseHeight + num;
			}
		}

		/// <summary>
		/// Drags the active handle. With the rotate modifiers and a rotatable referenced node it
		/// rotates; otherwise it moves. Switching between the two during one drag records the
		/// previous command and starts a new one.
		/// </summary>
		private void MoveHandle(SceneView.SelectionModifiers modifiers, IConstructionHost host, bool vertical, Vector3 offset, ref Vector3 newHitPoint)
		{
			SymbolAlignment alignment = SymbolAlignment.CWv;
			if (this.IsRotateMove(modifiers))
			{
				alignment = SymbolAlignment.CWW;
			}
			// A vertical drag always moves, overriding the rotate choice.
			if (vertical)
			{
				alignment = SymbolAlignment.CWv;
			}
			// When resizing isn't allowed the drag is ignored, before any state change is raised.
			if (!this.Project.SelectedObjectsCanBeResized)
			{
				return;
			}
			IRotatable rotatable = this.activeHandle.ReferencedNode as IRotatable;
			this.RaiseDrawingOperationChanged(DrawState.Moving);
			if (alignment == SymbolAlignment.CWW && rotatable != null)
			{
				// Switching from moving to rotating mid-drag records the move so far and starts a
				// separate rotate command.
				if (this.handleMoveCommand != null)
				{
					if (this.GetEditorContext() != null)
					{
						this.GetEditorContext().g().HUX.Record(this.handleMoveCommand, null, null);
					}
					this.handleMoveCommand = null;
				}
				if (this.handleRotateCommand == null)
				{
					this.handleRotateCommand = new RotateObjectCommand(rotatable);
				}
				this.activeHandle.Offset(offset, alignment);
				if (this.GetObjectDisplayEnabled() && !vertical)
				{
					// Rounds to the nearest multiple of RotationSnapAngle, unless object display
					// is off.
					double rotation = (Math.Round(rotatable.Rotation / RotationSnapAngle) * RotationSnapAngle);
					rotatable.Rotation = rotation;
				}
				newHitPoint = this.activeHandle.Position;
				this.handleRotateCommand.CaptureEndRotation();
				return;
			}
			// Switching from rotating back to moving records the rotation so far.
			if (this.handleRotateCommand != null)
			{
				if (this.GetEditorContext() != null)
				{
					this.GetEditorContext().g().HUX.Record(this.handleRotateCommand, null, null);
				}
				this.handleRotateCommand = null;
			}
			if (this.handleMoveCommand == null)
			{
				this.handleMoveCommand = new MoveObjectCommand(this.activeHandle);
			}
			// SnapOffset corrects offset; the hit point it returns is replaced below by the
			// handle's position after the move.
			if (this.GetObjectDisplayEnabled() && !vertical)
			{
				newHitPoint = this.SnapOffset(this.activeHandle, host, ref offset);
			}
			this.activeHandle.Offset(offset, alignment);
			newHitPoint = this.activeHandle.Position;
			this.handleMoveCommand.CaptureEndState();
		}

		/// <summary>
		/// Ends a drag. The handle and its construction state are released, and at most one open
		/// command is recorded, preferring the move, then the selection move, then the rotate. All
		/// three are cleared afterwards whether or not they were recorded.
		/// </summary>
		public override bool MouseUp(Ray ray, SceneView.SelectionModifiers modifiers, IConstructionHost host)
		{
			this.suppressMove = false;
			if (base.MouseUp(ray, modifiers, host))
			{
				return true;
			}
			if (this.activeHandle != null)
			{
				this.activeHandle = null;
				this.constructionLinesResolver = null;
				if (this.constructionLines != null)
				{
					this.constructionLines.Dispose();
					this.constructionLines = null;
				}
			}
			if (this.GetEditorContext() != null)
			{
				if (this.handleMoveCommand != null)
				{
					this.GetEditorContext().g().HUX.Record(this.handleMoveCommand, null, null);
					this.RaiseDrawingOperationChanged(DrawState.Idle);
				}
				else if (this.selectionMoveCommand != null)
				{
					// A selection drag is recorded only when some object moved past the HasMoved
					// threshold, so a click without a drag adds no record.
					bool changed = false;
					this.selectionMoveCommand.ForEachCommand(item =>
					{
						if ((item as MoveObjectCommand).HasMoved())
						{
							changed = true;
						}
					});
					if (changed)
					{
						this.GetEditorContext().g().HUX.Record(this.selectionMoveCommand, null, null);
					}
					this.RaiseDrawingOperationChanged(DrawState.Idle);
				}
				else if (this.handleRotateCommand != null)
				{
					this.GetEditorContext().g().HUX.Record(this.handleRotateCommand, null, null);
					this.RaiseDrawingOperationChanged(DrawState.Idle);
				}
			}

			this.handleMoveCommand = null;
			this.selectionMoveCommand = null;
			this.handleRotateCommand = null;
			return false;
		}

		/// <summary>
		/// True while a handle move, a selection move or a collection tool is active.
		/// </summary>
		public override bool ShouldAutoScroll
		{
			get { return this.selectionMoveCommand != null || this.handleMoveCommand != null || this.collectionTool != null; }
		}

		/// <summary>
		/// With an editor context, the project call runs inside one scope from it. With no context,
		/// using(null) is allowed and no scope is opened.
		/// </summary>
		public void MoveAllObjectsToLayer()
		{
			IDisposable undoGroup = null;
			if (this.GetEditorContext() != null)
			{
				undoGroup = this.GetEditorContext().g().HUX.CreateScope((Func<IDisposable>)null, (string)null);
			}
			using (undoGroup)
			{
				this.GetProject().u();
			}
		}

		/// <summary>
		/// Cancels the tool's current collection. The tool itself is dropped only when no points
		/// were collected or the cancel is forced, so after points have been collected, a first
		/// cancel clears the points and a second cancel drops the tool.
		/// </summary>
		public virtual void CancelCurrentDrawingOperation(CancelMode mode)
		{
			if (this.collectionTool != null)
			{
				this.collectionTool.CancelCollection();
				if (this.collectedPointCount == 0 || mode == CancelMode.Forced)
				{
					this.collectionTool = null;
					this.constructionLinesResolver = null;
					if (this.constructionLines != null)
					{
						this.constructionLines.Dispose();
						this.constructionLines = null;
					}
					this.keepDrawing = false;
					this.SetHighlightedObject(null);
					this.RaiseDrawingOperationChanged(DrawState.Idle);
				}
				this.collectedPointCount = 0;
			}
			else
			{
				// With no tool, any cancel ends material painting.
				if (this.isPaintingMaterial)
				{
					this.paintMaterial = null;
					this.isPaintingMaterial = false;
					this.keepDrawing = false;
					this.RaiseDrawingOperationChanged(DrawState.Idle);
				}
			}
		}

		public virtual bool CanStartDrawing
		{
			get { return true; }
		}

		/// <summary>
		/// Uses Reuse, so starting the same tool type again keeps the current tool and sets
		/// keepDrawing.
		/// </summary>
		protected void StartDrawing(ICollectionTool tool)
		{
			this.StartDrawingWithMode(tool, StartMode.Reuse);
		}

		protected void StartDrawingWithMode(ICollectionTool tool, StartMode mode)
		{
			if (!this.CanStartDrawing)
			{
				return;
			}
			// Starting a tool of the same runtime type as the current one only sets keepDrawing;
			// the current instance stays and the new one is not used.
			if (mode == StartMode.Reuse && tool != null && this.collectionTool != null && this.collectionTool.GetType() == tool.GetType())
			{
				this.keepDrawing = true;
			}
			else
			{
				// Any running tool or paint is force-cancelled first, so its Idle state is raised
				// before this Started.
				this.CancelCurrentDrawingOperation(CancelMode.Forced);
				this.collectionTool = tool;
				this.constructionLinesResolver = (this.collectionTool as IConstructionSource)?.CreateProvider();
				this.collectedPointCount = 0;
				this.RaiseDrawingOperationChanged(DrawState.Started);
			}
		}

		/// <summary>
		/// Picking the material already being painted only sets keepDrawing; a different material
		/// cancels the current operation and starts painting anew.
		/// </summary>
		public void StartMaterialPaint(MaterialBase material)
		{
			if (this.paintMaterial == material && this.isPaintingMaterial)
			{
				this.keepDrawing = true;
			}
			else
			{
				this.CancelCurrentDrawingOperation(CancelMode.Forced);
				this.paintMaterial = material;
				this.isPaintingMaterial = true;
				this.RaiseDrawingOperationChanged(DrawState.Started);
			}
		}

		/// <summary>
		/// These pass straight to the project's drawing defaults and record no undo command.
		/// </summary>
		public void SetDefaultMaterial(MaterialBase material)
		{
			this.GetProject().GetDrawingDefaults().SetMaterial(material);
		}

		public void SetDefaultDimension(float value)
		{
			this.GetProject().GetDrawingDefaults().SetDimension((double)value);
		}

		public void ResetDefaults()
		{
			this.GetProject().GetDrawingDefaults().Clear();
		}

		public void MoveSelectedToLayer(string layerName)
		{
			this.GetProject().GetDrawingDefaults().MoveSelectionToLayer(layerName);
		}

		/// <summary>
		/// cHw and cHL are always handled here, and chE only when cip is among the modifiers. cHL
		/// cancels without force and clears the selection. Any other key goes to the nudge keys and
		/// then to the base view.
		/// </summary>
		public override bool HandleKey(ColumnFlags key, ColumnFlags modifierKeys, IConstructionHost host)
		{
			switch (key)
			{
				case ColumnFlags.cHw:
					this.MoveAllObjectsToLayer();
					return true;
				case ColumnFlags.cHL:
					this.CancelCurrentDrawingOperation(CancelMode.None);
					this.Project.ClearSelection();
					return true;
				case ColumnFlags.chE:
					if ((modifierKeys & ColumnFlags.cip) != 0)
					{
						this.MoveAllObjectsToLayer();
						return true;
					}
					break;
			}

			if (this.HandleNudgeKey(key, modifierKeys, host))
			{
				return true;
			}

			return base.HandleKey(key, modifierKeys, host);
		}

		/// <summary>
		/// Requires both ciP and cip to be held. Each of four keys moves the current handle, or
		/// else the selection, by one pixel's world size along ±x or ±z, and records one command.
		/// </summary>
		private bool HandleNudgeKey(ColumnFlags key, ColumnFlags modifierKeys, IConstructionHost host)
		{
			if ((modifierKeys & (ColumnFlags.ciP | ColumnFlags.cip)) != (ColumnFlags.ciP | ColumnFlags.cip))
			{
				return false;
			}
			Vector3 vector = Vector3.ZERO;
			switch (key)
			{
				case ColumnFlags.cHS:
					vector = Vector3.NEGATIVE_UNIT_Z;
					break;
				case ColumnFlags.cHT:
					vector = Vector3.UNIT_Z;
					break;
				case ColumnFlags.cHr:
					vector = Vector3.NEGATIVE_UNIT_X;
					break;
				case ColumnFlags.cHs:
					vector = Vector3.UNIT_X;
					break;
				default:
					return false;
			}
			// There is nothing to nudge when the selection is empty and the project's check on the
			// current handle fails.
			if (this.Project.GetSelection().IsEmpty() && !this.Project.A(this.RenameLayer()))
			{
				return false;
			}
			if (this.RenameLayer() != null)
			{
				if (!this.Project.SelectedObjectsCanBeResized)
				{
					return false;
				}
				MoveObjectCommand command = new MoveObjectCommand(this.RenameLayer());
				// The step is scaled by the host's single-pixel size, so a pixel size of 0.05
				// moves the handle 0.05 along the axis.
				this.RenameLayer().Offset(vector * host.SinglePixelSizeRequest(), SymbolAlignment.CWv);
				command.CaptureEndState();
				this.GetEditorContext().g().HUX.Record(command, null, null);
			}
			else if (this.Project.GetSelection().HasItems())
			{
				if (!this.Project.SelectedObjectsCanBeMoved)
				{
					return false;
				}
				CompositeCommand command = this.CreateSelectionMoveCommand();
				this.OffsetSelection(vector * host.SinglePixelSizeRequest(), command);
				this.GetEditorContext().g().HUX.Record(command, null, null);
			}
			return true;
		}

		/// <summary>
		/// Acts only when exactly one object is selected. It moves that object so its position
		/// equals the given point and records the move.
		/// </summary>
		public void MoveSingleObjectTo(Vector3 position)
		{
			IPositionedObject movable = this.GetProject().GetSelection().IsSingle() ? this.GetProject().GetSelection().GetFirst() : null;
			if (movable == null)
			{
				return;
			}
			MoveObjectCommand command = new MoveObjectCommand(movable);
			movable.Offset(position - movable.Position, SymbolAlignment.CWv);
			command.CaptureEndState();
			this.EditorContext.g().HUX.Record(command, null, null);
		}

		/// <summary>
		/// Built from the project's C() value. Copy writes it into the fragment, and paste checks
		/// incoming fragments against it.
		/// </summary>
		protected internal ExportSettings GetLicenseInfo()
		{
			return ExportSettings.A(this.Project.C());
		}

		/// <summary>
		/// True when at least one selected object can be copied.
		/// </summary>
		public bool CanCopySelection()
		{
			return this.GetProject().GetSelection().HasItems() && this.GetProject().GetSelection().Exists(this.CanCopyObject);
		}

		public bool CanCutSelection()
		{
			return this.GetProject().GetSelection().HasItems() && this.GetProject().GetSelection().Exists(this.CanCutObject);
		}

		/// <summary>
		/// Copies the selection, and only when something was copied, calls MoveAllObjectsToLayer.
		/// </summary>
		public void HandlePasteCommand(ISessionProvider session, ProjectController controller)
		{
			if (this.CopySelectionToClipboard(session, controller))
			{
				this.MoveAllObjectsToLayer();
			}
		}

		// The clipboard commands under the names the project controller calls them by.
		public void A(ISessionProvider session, ProjectController controller) => this.HandlePasteCommand(session, controller);

		/// <summary>
		/// Forwards to PasteFromClipboard.
		/// </summary>
		public bool A(ISessionProvider session, ModelReader readContext, ProjectController controller) => this.PasteFromClipboard(session, readContext, controller);

		/// <summary>
		/// Hook called after the licence attribute and before the selected objects are written.
		/// </summary>
		protected virtual void WriteExtraFragmentData(ModelWriter writer)
		{
		}

		/// <summary>
		/// Hook called after the writer's shared data and before the Fragment element closes.
		/// </summary>
		protected virtual void WriteFragmentEnd(ModelWriter writer)
		{
		}

		/// <summary>
		/// Writes one Fragment element holding a LicenseInfo attribute, the persistable objects the
		/// project agrees to copy, and the writer's shared data. The text goes through ew so its
		/// hash can be passed to eX, and the result goes on the clipboard. Returns false, without
		/// touching the clipboard, when no selected object is persistable.
		/// </summary>
		public virtual bool CopySelectionToClipboard(ISessionProvider session, ProjectController controller)
		{
			if (this.GetProject().GetSelection().Exists(movable => movable is IXmlPersistable))
			{
				string text = null;
				byte[] array = null;
				bool useTemporaryFile = false;
				string temporaryFileName = null;
				// With a host window, the fragment goes to a temporary file and the clipboard gets
				// the file name. Without one, the fragment is written to memory and the clipboard
				// gets the text.
				if (controller.GetHostWindow() != null)
				{
					useTemporaryFile = true;
					temporaryFileName = controller.GetHostWindow().GetTemporaryFileName(FileDialogMode.Option7);
				}
				ModelWriter fragmentContext = new ModelWriter();
				using (TextWriter textWriter = controller.OpenOutputWriter(useTemporaryFile, ref temporaryFileName))
				{
					using (ew fragmentWriter = new ew(textWriter))
					{
						using (XmlWriter xmlWriter = XmlWriter.Create(fragmentWriter, XmlSettings.FragmentWriterSettings))
						{
							xmlWriter.WriteStartElement("Fragment");
							// The attribute has to be written before any child element, because
							// XmlWriter accepts attributes only before content.
							XmlHelper.a(xmlWriter, "LicenseInfo", this.GetLicenseInfo().BY());
							this.WriteExtraFragmentData(fragmentContext);
							this.GetProject().GetSelection().ForEach(movable =>
							{
								IXmlPersistable persistable = movable as IXmlPersistable;
								if (persistable != null && this.GetProject().ShouldCopyWithSelectionSet(persistable, this.GetProject().GetSelection()))
								{
									persistable.WriteToXml(xmlWriter, fragmentContext);
								}
							});
							fragmentContext.A(xmlWriter);
							this.WriteFragmentEnd(fragmentContext);
							xmlWriter.WriteEndElement();
						}
						// Read after the XmlWriter is disposed, so the hash covers the whole
						// fragment, including its end tag.
						array = fragmentWriter.HsH;
						if (useTemporaryFile)
						{
							// For a file, eX receives the hash while the file writer is still
							// open; for text in memory, it receives the text after the writer
							// closes.
							eX.A(textWriter, array, fragmentContext);
						}
					}
					if (useTemporaryFile)
					{
						text = temporaryFileName;
					}
					else
					{
						text = textWriter.ToString();
					}
				}
				if (text != null)
				{
					if (!useTemporaryFile)
					{
						eX.A(ref text, array, fragmentContext);
					}
					using (IClipboardPayload payload = session.GetSession())
					{
						payload.SetString(text);
					}
				}
				// Returns true once a persistable object was found, even if no text reached the
				// clipboard.
				return true;
			}
			return false;
		}

		// Called before and after the paste happens to do whatever cleanup/alignment the model needs
		protected virtual void SetupReadContext(ModelReader readContext)
		{
		}

		/// <summary>
		/// Called at the end of the Fragment element, before the pasted objects are handed to the
		/// tool.
		/// </summary>
		protected virtual void ReadContextFinished(ModelReader readContext)
		{
		}

		/// <summary>
		/// Called once when the Fragment element starts.
		/// </summary>
		protected virtual void BeforePasteObject()
		{
		}

		/// <summary>
		/// Called when the pasted objects' tool completes, whether by a placing click or by a
		/// cancel.
		/// </summary>
		protected virtual void AfterPasteObject()
		{
		}

		// Pastes an object fragment. Returns true if something was pasted.
		public virtual bool PasteFromClipboard(ISessionProvider session, ModelReader readContext, ProjectController controller)
		{
			// Reads the clipboard text, checks it, then reads it twice: once so the read context
			// can collect items, and once to create objects inside the Fragment element. Returns
			// true only when at least one object was created and handed to a PastedObjectsTool.
			bool pasteSucceeded = false;

			string text;
			using (IClipboardPayload payload = session.GetSession())
			{
				text = payload.GetString();
			}

			if (text != null)
			{
				try
				{
					bool canPaste = false;
					using (TextReader textReader = controller.OpenInputReader(text))
					{
						// eX.A returns 1 for every reader, so whether canPaste is set here depends
						// only on the editor context's Bw() check.
						if (eX.A(textReader, ((LoadContext)readContext).GetContext()) == 0 || this.EditorContext.b().Bw())
						{
							canPaste = true;
						}
						else if (controller != null && controller.GetHostWindow() != null)
						{
							// A rejected fragment reports an error and pastes nothing.
							controller.GetHostWindow().NotifyError(LocalizedStrings.BadXmlPaste(), false);
						}
					}
					if (canPaste)
					{
						// SetupReadContext runs once, before both read passes.
						this.SetupReadContext(readContext);

						((LoadContext)readContext).SetFormat(LoadContext.ExperimentFormat.DQw);
						// First pass: the reader is moved to the root element and the read context
						// reads its items. The text is opened again for the second pass because
						// this reader is used up.
						using (TextReader textReader2 = controller.OpenInputReader(text))
						{
							using (XmlReader xmlReader = XmlReader.Create(textReader2, XmlSettings.ReaderSettings))
							{
								xmlReader.MoveToContent();
								readContext.ReadItems(xmlReader);
							}
						}

						using (TextReader textReader3 = controller.OpenInputReader(text))
						{
							using (XmlReader xmlReader = XmlReader.Create(textReader3, XmlSettings.ReaderSettings))
							{
								xmlReader.MoveToContent();
								bool hasLicenseInfo = false;
								List<IDisplayContainer> pastedObjects = new List<IDisplayContainer>();

								// Accepts the fragment only when it has a non-empty LicenseInfo
								// attribute that the current licence info accepts. A missing or
								// empty attribute leaves hasLicenseInfo false without reporting an
								// error; a rejected one reports the paste error.
								void ReadLicenseInfo(XmlReader reader)
								{
									string licenseInfo = reader.GetAttribute("LicenseInfo");
									if (!string.IsNullOrEmpty(licenseInfo))
									{
										string message = null;
										if (!this.GetLicenseInfo().A(licenseInfo, ref message))
										{
											if (controller != null && controller.GetHostWindow() != null)
											{
												controller.GetHostWindow().NotifyError(LocalizedStrings.BadXmlPaste(), false);
											}
										}
										else
										{
											hasLicenseInfo = true;
										}
									}
								}

								// Runs the subclass hook when the Fragment element starts and
								// returns no scope object.
								IDisposable BeginPasteWrapper(XmlReader reader)
								{
									this.BeforePasteObject();
									return null;
								}

								// Child reader used while importing: each child that yields an
								// object is added to the pasted list.
								bool ReadFragmentObject(XmlReader reader)
								{
									IDisplayContainer readObject = this.GetProject().CreateObjectFromXml(reader, readContext);
									if (readObject != null)
									{
										pastedObjects.Add(readObject);
										return true;
									}
									return false;
								}

								// Reads nothing unless the licence attribute was accepted.
								// Otherwise it creates objects from consecutive elements inside
								// the project's scopes, and returns whether anything was read.
								bool ReadPasteBody(XmlReader reader)
								{
									if (!hasLicenseInfo)
									{
										return false;
									}
									bool readAny = false;
									using (this.GetProject().aB())
									{
										using (this.GetProject().BeginChangeBatch())
										{
											using (readContext.BeginItemRead())
											{
												bool readObject;
												// Each pass reads one element. While importing, an
												// element that isn't itself an object has its
												// children read as objects and the loop continues;
												// the loop stops at the first element that yields
												// neither.
												do
												{
													readObject = false;
													using (readContext.ObjectLoadContext())
													{
														IDisplayContainer pasted = this.GetProject().CreateObjectFromXml(xmlReader, readContext);
														if (pasted != null)
														{
															readAny = true;
															pastedObjects.Add(pasted);
															readObject = true;
														}
														else if (readContext.IsImporting())
														{
															readAny = true;
															readContext.ReadChildElements(xmlReader, new LoadContext.ChildElementReader(ReadFragmentObject));
															readObject = true;
														}
													}
												}
												while (readObject);
											}
											if (readContext.c(xmlReader))
											{
												readAny = true;
											}
										}
									}
									return readAny;
								}

								// Hands the pasted objects to a new PastedObjectsTool started in
								// Default mode, which force-cancels any current tool so the paste
								// takes over. The next click places the objects. With no objects,
								// pasteSucceeded stays false.
								void FinishPaste(XmlReader reader)
								{
									this.ReadContextFinished(readContext);
									IDisplayContainer[] pasted = pastedObjects.ToArray();
									if (pasted.Length != 0)
									{
										PastedObjectsTool tool = new PastedObjectsTool(pasted, this.GetProject());
										tool.AddCompletedHandler((sender, args) => this.AfterPasteObject());

										this.StartDrawingWithMode(tool, StartMode.Default);
										pasteSucceeded = true;
									}
								}

								// The four local functions are handed to XmlHelper.A for the
								// Fragment element; they share hasLicenseInfo and pastedObjects
								// through their closures.
								XmlHelper.A(xmlReader, "Fragment", new XmlHelper.ElementReadAction(ReadLicenseInfo), new XmlHelper.ElementStarter(BeginPasteWrapper), new XmlHelper.ElementHandler(ReadPasteBody), new XmlHelper.ElementEnder(FinishPaste));
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure while reading is traced, and the method returns whatever
					// pasteSucceeded held at that point.
					System.Diagnostics.Trace.TraceError("Exception pasting into drawing view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
			return pasteSucceeded;
		}
	}
}

/// <summary>
/// Writes a copied fragment through to the writer it wraps and keeps a hash of all the text that
/// went through (HsH), which the copy writes into the fragment beside the licence info. Nothing
/// here checks it: the paste-side check is where the licence is tested.
/// </summary>
internal class ew : System.IO.TextWriter
{
    private readonly System.IO.TextWriter inner;
    /// <summary>
    /// Copy of every character passed through, kept in memory so the hash can be computed over it.
    /// </summary>
    private readonly System.Text.StringBuilder written = new System.Text.StringBuilder();

    public ew(System.IO.TextWriter inner)
    {
        this.inner = inner;
    }

    /// <summary>
    /// Uses the inner writer's encoding, so the output is declared the same way it is written.
    /// </summary>
    public override System.Text.Encoding Encoding => inner.Encoding;

    /// <summary>
    /// The three Write overrides cover single characters, buffers and strings. Each appends to the
    /// copy before passing the text on, so the hash matches what the inner writer received.
    /// </summary>
    public override void Write(char value)
    {
        written.Append(value);
        inner.Write(value);
    }

    public override void Write(char[] buffer, int index, int count)
    {
        written.Append(buffer, index, count);
        inner.Write(buffer, index, count);
    }

    public override void Write(string value)
    {
        written.Append(value);
        inner.Write(value);
    }

    /// <summary>
    /// Flushes only the inner writer; the in-memory copy needs no flushing.
    /// </summary>
    public override void Flush()
    {
        inner.Flush();
    }

    /// <summary>The SHA-256 hash of the UTF-8 text written so far.</summary>
    public byte[] HsH
    {
        // Recomputed from the whole copy on every read, so reading it partway through gives the
        // hash of what has been written so far.
        get
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(written.ToString()));
            }
        }
    }
}

/// <summary>
/// Stand-in for the licence signature of copied fragments: a fragment is signed with a hash of
/// its text (ew.HsH) and the licence information, and a paste accepts an unsigned fragment only
/// under a valid licence. The signing and its key are not part of this source, so nothing is
/// signed and no fragment is taken as signed: a paste goes through only where the licence check
/// that the callers make beside it passes.
/// </summary>
internal static class eX
{
    /// <summary>
    /// Does nothing with the writer, the hash or the context.
    /// </summary>
    internal static void A(System.IO.TextWriter writer, byte[] hash, ModelWriter context)
    {
    }

    /// <summary>
    /// Leaves the text unchanged, so the clipboard gets the fragment exactly as written.
    /// </summary>
    internal static void A(ref string text, byte[] hash, ModelWriter context)
    {
    }

    /// <summary>0 when the fragment's signature is valid; no signature is ever valid here.</summary>
    internal static int A(System.IO.TextReader reader, global::AgentStatistics.ModelContext context)
    {
        // The reader is never read, so the paste path opens the text again for its own passes.
        return 1;
    }
}
