using AgentModel;
using AgentPopulations;
using AgentStatistics;
using App.Expressions;
using App.Facility;
using App.ModelHelper;
using Engine;
using System.Collections.Generic;
using System.Linq;
using ValueProviders;

namespace Displays
{
	/// <summary>
	/// This class is the root of the object's stand-alone graphics. It holds a group for the object
	/// with its label and an optional breakpoint indicator, placed at the object's location.
	/// </summary>
	abstract class EntityGraphics : IDisplayInstance
	{
		#region FIELDS

		protected readonly ChartSettings ModelObject;
		protected IDisplayTransform Group;
		protected DisplayRole ViewMode;
		protected bool IsInitializing;
		protected ITextBounds Label;
		protected IBitmapLabel BreakpointIndicator;

		#endregion

		#region CONSTRUCTORS

		/// <summary>
		/// Construct the stand-alone graphics for the object. 
		/// If the argument draw_graphics is 'false', then the default graphics will not be created.
		/// </summary>
		protected EntityGraphics(ChartSettings object_record_in, IModelScene view_node, ChangeKind process_view_context, DisplayRole p2, AldaLix.Vector3 offset, bool draw_graphics = true) : base()
		{
			ModelObject = object_record_in;
			Offset = offset;
			ViewMode = p2;
			Group = view_node.CreateGroup();
			// The group carries the model object so hits on any child can be traced back to it.
			Group.Object = this.ModelObject;
			// With draw_graphics false only the empty group exists; no label, symbol or first
			// placement is made.
			if (draw_graphics)
			{
				this.CreateAdditionalGraphics(view_node, process_view_context);
				IsInitializing = true;
				// IsInitializing is raised only around this first update, so subclasses can skip
				// work that needs fully built graphics; it is always cleared afterwards.
				this.UpdateGraphics(DisplayGroupKind.Static, view_node, process_view_context, AldaLix.Vector3.UNIT_SCALE, null, null, null);
				IsInitializing = false;
			}
		}



		#endregion

		#region INTERFACE



		internal IDisplayTransform GetGroup()
		{
			return Group;
		}

		protected abstract void CreateAdditionalGraphics(IModelScene view_node, ChangeKind context);

		/// <summary>
		/// A label is shown only in the normal role and only when the object is not placed on
		/// another object; with a null ModelObject the chain yields null, so the label stays on.
		/// </summary>
		protected virtual bool UseLabel { get { return (ViewMode == DisplayRole.Primary && ModelObject?.Cm()?.GetAttachmentParent() == null); } }

		protected virtual bool UseIndicator { get { return ViewMode == DisplayRole.CWw; } }

		public ITextBounds GetLabel()
		{
			return Label;
		} // return label for coloration

		protected virtual bool DoStaticLocationUpdates { get { return true; } }

        protected virtual ObjectRunSpace GetRunSpace(ObjectRunSpace run_space)
        {
            if (ModelObject != null&& run_space != null)
                return ((global::App.Elements.Element)ModelObject.Cm()).GetRunSpace(run_space) as ObjectRunSpace;
            else
                return null;
        }
        protected virtual ObjectRunSpace GetParentRunSpace(ObjectRunSpace run_space)
        {
            return run_space;
        }

        protected virtual string GetLabelContents(ObjectRunSpace run_space)
        {
            return this.ModelObject?.Cm()?.InstanceName;
		}

		private AldaLix.Vector3 _offset;

		public virtual void UpdateGraphics(DisplayGroupKind animation, IModelScene host, ChangeKind context, AldaLix.Vector3 scale, IDisplayTransform parent, ObjectRunSpace run_space, PlacementContext sim_state)
		{
			// Update the label content and position (label is allowed to be null).
			if (UseLabel && Label != null)
			{
				Label.SetParameters(GetLabelContents(run_space));
			}
			// The indicator exists only while a breakpoint is set: created lazily on first sight,
			// destroyed and nulled once the breakpoint is gone.
			if (UseIndicator)
			{
				Breakpoint breakpoint = (ModelObject?.Cm() as IBreakpointable)?.Breakpoint;
				if (( breakpoint) != null)
				{
					// Without a host no indicator can be made, so SetParameters below is skipped
					// through the null check.
					if (BreakpointIndicator == null && host != null) {
						BreakpointIndicator = host.CreateIndicator();
						Group?.Add(BreakpointIndicator);
					}

					BreakpointIndicator?.SetParameters(BreakpointStyle.GetIcon(( breakpoint)), null);
				}
				else if (BreakpointIndicator != null)
				{
					Group?.DestroyChild(BreakpointIndicator);
					BreakpointIndicator = null;
				}
			}
			if (DoStaticLocationUpdates)
			{
				// move local group to global parent position:
				Group?.MoveTo(GeometryConverter.FromEqVector(this.GetAnchorLocation(animation, run_space)) + Offset);
			}
		}

		protected Location2 GetAnchorLocation(DisplayGroupKind animation, ObjectRunSpace run_space)
		{
			// Run-time location is used only while animating or when a run space is given;
			// otherwise the design location applies.
			if (animation != DisplayGroupKind.Static || run_space != null)
				{
				ObjectRunSpace r;
				if ((r = GetRunSpace(run_space)) != null)
					{
				Agent2 agent;
				// A static parent of an agent population does not move with its run space, so it
				// falls back to the design location.
				if (!((( agent = r as Agent2)?.IsAgentPopulationStaticParent ?? false)))
					{
						return r.Location;
					}
				}
			}
			// Location2.biG is the fallback when there is no object or no design location.
			return ModelObject?.Cm()?.GRb ?? Location2.biG;
		}



		/// <summary>
		/// When a parent is given it owns the group and removes it; otherwise the group destroys
		/// itself. Label and indicator die with the group, so only the references are cleared.
		/// </summary>
		public virtual void DestroyGraphics(IDisplayTransform parent)
		{
			if (Group != null)
			{
				if (parent != null)
				{
					parent.DestroyChild(Group);
				}
				else
				{
					Group.Destroy();
				}
				this.Group = null;
				this.Label = null;
				this.BreakpointIndicator = null;
			}
		}

		public IEnumerable<IDrawingElement> ChildDisplays3
		{
			get
			{
				if (Group != null)
				{
					yield return Group;
				}
			}
		}

		public AldaLix.Vector3 Offset { get => _offset; set => _offset = value; }
		public virtual IEnumerable<IDisplayInstance> ChildGraphics
		{
			get
			{
				return null;
			}
		}
		public IDisplayContainer Element
		{
			get
			{
				return ModelObject;
			}
		}
		public IEnumerable<AldaLix.IMaterial> Materials3
		{
			get
			{
				// Returns null, not an empty sequence, when gDP is absent; decorators without a
				// material are skipped.
				if (ModelObject.gDP != null)
				{
					return ModelObject.gDP.Select(m => m.Decorator?.GetMaterial((IMaterialFactory) null)).Where(m => m != null).Select(m => m);
				}
				return null;
			}
		}

		// IDisplayInstance reads the same members under its own names.
		IEnumerable<IDrawingElement> IDisplayInstance.TopLevelDisplays => ChildDisplays3;

		IEnumerable<IDisplayInstance> IDisplayInstance.ChildDisplays => ChildGraphics;

		IDisplayContainer IDisplayInstance.Source => Element;

		IEnumerable<AldaLix.IMaterial> IDisplayInstance.AppliedMaterials => Materials3;
		#endregion
	}
}
