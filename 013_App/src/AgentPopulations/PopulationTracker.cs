/*
 * Keeps the agent population members under one run space and decides which of them need placing on
 * each pass, and provides a two-point tool that builds a square symbol instance. PopulationTracker
 * gathers members at construction and as child references register, subscribes to their state
 * changes, and on each change sorts an agent as static or moving. PlaceMembers places every
 * pending agent, then drops static ones after that single placement. PointCollector stores a first
 * point, previews a square while the pointer moves, and on the second point builds a scaled symbol
 * centred in that square.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Adapters;
using App.Facility;
using App.Tokens;
using AgentModel;
using App.Containers;
using App.Expressions3;
using App.Model;
using App.Model2;
using AgentPopulations;
using Presentation;
using Displays;

namespace AgentPopulations
{
	internal sealed class PopulationTracker : IDisposable
	{
		private readonly ObjectRunSpace runSpace;

		private readonly ObjectView objectView;

		/// <summary>
		/// The handler delegates are created once, so Track and Untrack pass the same instances to
		/// subscribe and unsubscribe.
		/// </summary>
		private readonly ContextAction positionChangedAction;

		private readonly ContextAction speedChangedAction;

		private readonly ContextAction orientationChangedAction;

		private readonly EventHandler sizeIndexChangedHandler;

		/// <summary>
		/// trackedAgents holds every agent with live subscriptions, pendingAgents holds those
		/// PlaceMembers will place next, and staticAgents holds pending agents that need only one
		/// more placement.
		/// </summary>
		private HashSet<Agent2> trackedAgents = new HashSet<Agent2>();

		private HashSet<Agent2> pendingAgents = new HashSet<Agent2>();

		private HashSet<Agent2> staticAgents = new HashSet<Agent2>();

		public PopulationTracker(ObjectRunSpace runSpace, ObjectView objectView)
		{
			this.runSpace = runSpace;
			this.objectView = objectView;
			positionChangedAction = OnPositionChanged;
			speedChangedAction = OnSpeedChanged;
			orientationChangedAction = OnOrientationChanged;
			sizeIndexChangedHandler = OnSizeIndexChanged;
			foreach (Agent2 item in GetPopulationMembers())
			{
				Track(item);
			}
			runSpace.AddReferenceRegisteredHandler(OnChildAdded);
			runSpace.AddReferenceUnregisteredHandler(OnChildRemoved);
		}

		/// <summary>
		/// Takes members of static parents among the child run spaces, keeping only those whose
		/// GetStartingCost() is true and whose current parent is this run space. The query is lazy,
		/// so each caller sees the children as they are now. A null child list yields no members.
		/// </summary>
		private IEnumerable<Agent2> GetPopulationMembers()
		{
			if (runSpace.ChildRunSpaces != null)
			{
				return from parent in runSpace.ChildRunSpaces.OfType<Agent2>()
					where parent.IsAgentPopulationStaticParent
					from member in parent.GetHierarchicalDisplayName().Members
					where member.GetStartingCost() && object.ReferenceEquals(member.CurrentParentObjectRunSpace, runSpace)
					select member;
			}
			return Enumerable.Empty<Agent2>();
		}

		private void OnChildAdded(object sender, ObjectRunSpace.RunSpaceEventArgs e)
		{
			// The contains check keeps an agent that was already tracked from being subscribed a
			// second time.
			if (!trackedAgents.Contains(e.GetRunSpace()) && e.GetRunSpace().IsAgentPopulationMember)
			{
				Track(e.GetRunSpace());
			}
		}

		private void OnChildRemoved(object sender, ObjectRunSpace.RunSpaceEventArgs e)
		{
			// The agent is removed from all three sets before its symbol is marked dirty, so no
			// later pass places it again.
			Untrack(e.GetRunSpace(), remove: true);
			objectView.MarkSymbolDirty(e.GetRunSpace());
		}

		/// <summary>
		/// An agent counts as moving as soon as any one test passes, and as static only when every
		/// test fails. This includes a nonzero X or Z from IsReportable() and the case where it has
		/// no size expression.
		/// </summary>
		private bool IsMoving(Agent2 agent)
		{
			if (agent is TravelingEntity travelingEntity)
			{
				if (travelingEntity.GetRunSpaceOwner().GetNumericValue() != 0.0)
				{
					return true;
				}
				// A riding entity counts as moving only when its transporter has a nonzero nominal
				// size and a nonzero minimum size.
				if (travelingEntity.IsRiding() && travelingEntity.GetTransporter() != null && ((ObjectRunSpace)travelingEntity.GetTransporter()).GetNominalSize() != 0.0 && ((ObjectRunSpace)travelingEntity.GetTransporter()).GetMinimumSize() != 0.0)
				{
					return true;
				}
			}
			DisplayController displayController = objectView.GetSymbolHandle(agent);
			if (displayController != null && displayController.IsOverlayed())
			{
				return true;
			}
			if (displayController != null && displayController.HasDynamicAgents())
			{
				return true;
			}
			ChartSettings chartSettings = objectView.GetObjectNode(agent.Definition as AttachedObjectType);
			if (chartSettings != null && chartSettings.IsAnimated())
			{
				return true;
			}
			if (agent.IsReportable().GetX() != 0.0 || agent.IsReportable().GetZ() != 0.0)
			{
				return true;
			}
			if (!agent.GetHasSizeExpression())
			{
				return true;
			}
			return false;
		}

		private void Track(Agent2 agent)
		{
			trackedAgents.Add(agent);
			pendingAgents.Add(agent);
			if (!IsMoving(agent))
			{
				staticAgents.Add(agent);
			}
			agent.IsReportable().SubscribeStateChange(positionChangedAction, null);
			((ObjectRunSpace)agent).GetHierarchicalNameWithDisplay().SubscribeStateChange(orientationChangedAction, null);
			((ObjectRunSpace)agent).AddSizeIndexChangedHandler(sizeIndexChangedHandler);
			TravelingEntity travelingEntity = agent as TravelingEntity;
			if (travelingEntity != null)
			{
				travelingEntity.GetRunSpaceOwner().SubscribeStateChange(speedChangedAction, null);
			}
		}

		private void Untrack(Agent2 agent, bool remove)
		{
			agent.IsReportable().UnsubscribeStateChange(positionChangedAction, null);
			((ObjectRunSpace)agent).GetHierarchicalNameWithDisplay().UnsubscribeStateChange(orientationChangedAction, null);
			((ObjectRunSpace)agent).RemoveSizeIndexChangedHandler(sizeIndexChangedHandler);
			TravelingEntity travelingEntity = agent as TravelingEntity;
			if (travelingEntity != null)
			{
				travelingEntity.GetRunSpaceOwner().UnsubscribeStateChange(speedChangedAction, null);
			}
			if (remove)
			{
				trackedAgents.Remove(agent);
				pendingAgents.Remove(agent);
				staticAgents.Remove(agent);
			}
		}

		private void OnPositionChanged(StateRunSpace state)
		{
			Agent2 agent = state.GetRunSpace() as Agent2;
			UpdateAgent(agent);
		}

		private void OnOrientationChanged(StateRunSpace state)
		{
			Agent2 agent = state.GetRunSpace() as Agent2;
			UpdateAgent(agent);
		}

		private void OnSizeIndexChanged(object sender, EventArgs e)
		{
			Agent2 agent = sender as Agent2;
			UpdateAgent(agent);
		}

		private void OnSpeedChanged(StateRunSpace state)
		{
			Agent2 agent = state.GetRunSpace() as Agent2;
			UpdateAgent(agent);
		}

		private void OnAgentChanged(object sender, EventArgs e)
		{
			Agent2 agent = sender as Agent2;
			UpdateAgent(agent);
		}

		/// <summary>
		/// Every update puts the agent back into pending. A static agent is also queued for release
		/// after its next placement. A moving agent leaves the static set and has its symbol marked
		/// dirty.
		/// </summary>
		private void UpdateAgent(Agent2 agent)
		{
			if (!IsMoving(agent))
			{
				pendingAgents.Add(agent);
				staticAgents.Add(agent);
				return;
			}
			pendingAgents.Add(agent);
			staticAgents.Remove(agent);
			objectView.MarkSymbolDirty(agent);
		}

		internal void RefreshAll()
		{
			foreach (Agent2 item in GetPopulationMembers())
			{
				UpdateAgent(item);
			}
		}

		/// <summary>
		/// Each pending agent is placed at its IsReportable() vector, with its element data
		/// composed with the X-forward to Z-forward rotation.
		/// </summary>
		public void PlaceMembers(PlacementContext context, AldaLix.Vector3 offset, IDisplayTransform parentGroup)
		{
			foreach (Agent2 pendingAgent in pendingAgents)
			{
				context.Place(pendingAgent, pendingAgent.IsReportable().GetVector(), offset, pendingAgent.GetElementData() * AldaLix.Quaternion.ROTATEFROMXFORWARDTOZFORWARD, null, parentGroup);
				if (pendingAgents.Count == 0)
				{
					break;
				}
			}
			// Static agents leave pending and lose their symbol after this placement. Clearing the
			// set means they return only through a later UpdateAgent.
			foreach (Agent2 staticAgent in staticAgents)
			{
				pendingAgents.Remove(staticAgent);
				objectView.ReleaseSymbol(staticAgent);
			}
			staticAgents.Clear();
		}

		public void Dispose()
		{
			// Untrack is called with remove set to false because removing from trackedAgents while
			// enumerating it would throw. The sets are cleared afterwards instead.
			foreach (Agent2 trackedAgent in trackedAgents)
			{
				Untrack(trackedAgent, remove: false);
			}
			trackedAgents.Clear();
			pendingAgents.Clear();
			staticAgents.Clear();
			runSpace.RemoveReferenceRegisteredHandler(OnChildAdded);
			runSpace.RemoveReferenceUnregisteredHandler(OnChildRemoved);
		}
	}
}

namespace Displays
{
	internal class PointCollector : ICollectionTool
	{
		private GraphicsContainer graphics;

		private SymbolList symbols;

		private IGraphicsImporter importer;

		private IProgressReporter progress;

		private IDisplayLine previewLine;

		/// <summary>
		/// While hasFirstPoint is false, the next CollectPoint only records the anchor.
		/// </summary>
		private bool hasFirstPoint = false;

		private AldaLix.Vector3 firstPoint = AldaLix.Vector3.ZERO;

		public PointCollector(GraphicsContainer graphics, SymbolList symbols, IGraphicsImporter importer, IProgressReporter progress)
		{
			this.graphics = graphics;
			this.symbols = symbols;
			this.importer = importer;
			this.progress = progress;
		}

		/// <summary>
		/// The first call stores the anchor and returns an empty set. The second call builds the
		/// symbol and always resets the anchor and preview, even if the build fails.
		/// </summary>
		public TargetSet CollectPoint(AldaLix.Vector3 point, IDisplayContainer container, IConstructionHost host)
		{
			if (!hasFirstPoint)
			{
				firstPoint = point;
				hasFirstPoint = true;
				return TargetSet.Empty;
			}
			IDisplayContainer created = null;
			try
			{
				PenStyle style = importer.Import(progress).Data;
				if (style != null)
				{
					AldaLix.Vector3 vector = GetSquareExtent(point);
					double size = Math.Max(Math.Abs(vector.x), Math.Abs(vector.z));
					AldaLix.Vector3 vector2 = style.GetSize();
					// For example, with anchor (0,0,0) and point (3,0,-5), the square extent is
					// (5,0,-5) and the size is 5. A style size of (2,y,4) then gives a scale of
					// 5/4 = 1.25.
					double scale = size / Math.Max(vector2.x, vector2.z);
					SymbolDefinition symbol = symbols.AddSymbol();
					symbol.GetGraph().CreateGeometry(AldaLix.Vector3.ZERO, scale, style);
					// The instance is placed at the square's centre, which is (2.5,0,-2.5) in the
					// example above.
					created = graphics.CreateSymbolInstance(firstPoint + vector / 2.0, symbol);
				}
				// Progress is disposed only when the import and build finish without an exception.
				progress.Dispose();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Exception collecting points for geometry. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
			}
			if (previewLine != null)
			{
				previewLine.Destroy();
				previewLine = null;
			}
			hasFirstPoint = false;
			firstPoint = AldaLix.Vector3.ZERO;
			if (created != null)
			{
				return TargetSet.Create(created);
			}
			return TargetSet.Empty;
		}

		/// <summary>
		/// Both axes are stretched to the larger absolute delta while keeping their signs. A zero
		/// delta has sign 0, so that axis stays 0; for example, (4,0,0) stays (4,0,0).
		/// </summary>
		private AldaLix.Vector3 GetSquareExtent(AldaLix.Vector3 point)
		{
			AldaLix.Vector3 vector = point - firstPoint;
			double extent = Math.Max(Math.Abs(vector.x), Math.Abs(vector.z));
			return new AldaLix.Vector3((double)Math.Sign(vector.x) * extent, 0.0, (double)Math.Sign(vector.z) * extent);
		}

		public void AdjustLastPoint(AldaLix.Vector3 point, IConstructionHost host)
		{
			if (hasFirstPoint)
			{
				if (previewLine == null)
				{
					// The preview box is created on the first move after the anchor is set and
					// reused until collection ends.
					previewLine = graphics.Display.CreateBoundingBox();
				}
				AldaLix.Vector3 vector = GetSquareExtent(point);
				previewLine.SetParameters(firstPoint, firstPoint + vector, Math.Max(Math.Abs(vector.x), Math.Abs(vector.z)));
			}
		}

		public OptionalTarget FinishCollection(ChangeKind changeKind, AldaLix.Vector3 point)
		{
			// Finishing only cancels, so a symbol is created only by a second CollectPoint.
			CancelCollection();
			return OptionalTarget.None;
		}

		public void CancelCollection()
		{
			if (previewLine != null)
			{
				previewLine.Destroy();
				previewLine = null;
			}
			hasFirstPoint = false;
			firstPoint = AldaLix.Vector3.ZERO;
		}
	}
}
