using System.Collections.Generic;
using System.Linq;
using AddInRegistry;
using AgentPopulations;
using AgentStatistics;
using App.Containers;
using App.Drawing;
using App.Expressions;
using App.ModelHelper;
using App.Tokens;
using Displays;
using ValueProviders;

namespace AgentModel
{
	/// <summary>
	/// The graphic wrapper for a link placed in a facility view (the path-object sibling of
	/// ChartSettings). Its breakpoint is its link's breakpoint.
	/// </summary>
	internal class IPathSegment : IDisplayContainer, IPositionedObject, IBreakpointable, IXmlPersistable
	{
		private readonly NetworkLink link;
		private readonly ObjectView view;
		private bool flagged;

		public IPathSegment(NetworkLink link, ObjectView view)
		{
			this.link = link;
			this.view = view;
		}

		/// <summary>The link this graphic shows.</summary>
		public NetworkLink GetLink()
		{
			return link;
		}

		/// <summary>The link under its short name.</summary>
		public NetworkLink CG()
		{
			return link;
		}

		/// <summary>The segment's on/off setting, as the selection commands read it (IsPathSegmentFlagSet, IsPathSegmentFlagChecked).</summary>
		public bool IsFlagged() => flagged;

		/// <summary>Sets the segment's on/off setting (SetPathSegmentFlag).</summary>
		public void SetFlagged(bool value) => flagged = value;

		/// <summary>The link under the name the command code uses.</summary>
		public NetworkLink ObjectInstance
		{
			get
			{
				return link;
			}
		}

		/// <summary>The graphic stands where its link begins.</summary>
		public AldaLix.Vector3 Position
		{
			get
			{
				return GeometryConverter.FromEqVector(link.AllPoints().First());
			}
		}

		/// <summary>
		/// Moves the link's interior points by <paramref name="delta"/>; its end nodes are objects of
		/// their own and move on their own.
		/// </summary>
		public void Offset(AldaLix.Vector3 delta, SymbolAlignment alignment)
		{
			if (link.InteriorPoints == null)
			{
				return;
			}
			link.SetInteriorPoints(link.InteriorPoints.Select(point => GeometryConverter.ToEq(GeometryConverter.FromEqVector(point) + delta)).ToArray());
		}

		/// <summary>The graphic is saved as its object's element.</summary>
		public void WriteToXml(System.Xml.XmlWriter writer, ModelWriter context)
		{
			link.WriteElementXml(writer, context);
		}

		/// <summary>
		/// Saves the graphic inside its link's element, as the view writes it: an empty graphic
		/// element, as ChartSettings writes for an object without a graphic (the link's points are
		/// the link's own values; its element is the caller's).
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer, ModelWriter context) => ChartSettings.WriteEmpty(writer, context);

		/// <summary>
		/// Reads nothing: ObjectView read the object's element when it made the graphic for the object.
		/// </summary>
		public void ReadFromXml(System.Xml.XmlReader reader, ModelReader context)
		{
		}

		/// <summary>
		/// Reads the graphic's saved element (WriteXml): it holds nothing, so it is passed over;
		/// false, with nothing read, when the reader is on another element.
		/// </summary>
		public bool ReadXml(System.Xml.XmlReader reader, ModelReader context)
		{
			if (reader.NodeType != System.Xml.XmlNodeType.Element || reader.Name != ChartSettings.GraphicElementName)
			{
				return false;
			}
			reader.Skip();
			return true;
		}

		#region IDisplayContainer

		/// <summary>The graphic is taken out through the view that holds it.</summary>
		public void Delete(ChangeKind changeOwner)
		{
			((ChangeKind)view).B(this, ChangeKind.RemoveKind.EFX);
		}

		/// <summary>
		/// There are no handles; the graphic follows its link's points.
		/// </summary>
		public List<ILinkNode> Handles
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// A link line through the link's points (moved by the offset), with the link's name in a
		/// label that goes with the line.
		/// </summary>
		public IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind displayOwner, DisplayRole role, AldaLix.Vector3 offset)
		{
			ILinkConnector line = scene.CreateLinkLine();
			line.Object = this;
			ITextBounds label = scene.CreateLabel(line);
			label.Object = this;
			return new LinkSegmentDisplay(this, line, label, offset, at =>
			{
				line.SetVertices(link.AllPoints().Select(point => GeometryConverter.FromEqVector(point) + at).ToList());
				label.SetParameters(link.InstanceName);
			});
		}

		/// <summary>
		/// The display of a link segment: its line, and the label with the link's name, which the
		/// facility view's rename in place edits over (g).
		/// </summary>
		internal sealed class LinkSegmentDisplay : ElementDisplay, IDisplayInstance
		{
			private ITextBounds label;

			public LinkSegmentDisplay(IPathSegment source, ILinkConnector line, ITextBounds label, AldaLix.Vector3 offset, System.Action<AldaLix.Vector3> redraw)
				: base(source, line, offset, redraw)
			{
				this.label = label;
			}

			/// <summary>The label with the link's name; null once the display is destroyed.</summary>
			public ITextBounds GetLabel() => label;

			/// <summary>The label goes with the line.</summary>
			public new void DestroyGraphics(IDisplayTransform transform)
			{
				if (label != null)
				{
					label.Destroy();
					label = null;
				}
				base.DestroyGraphics(transform);
			}
		}

		/// <summary>
		/// Styles a link line: a solid line of the given colour, with the given extrusions, surface
		/// kind, width, pixel width and texture offset (the line's SetParameters, whose colour is
		/// the packed ARGB value), scaled with the scene or not.
		/// </summary>
		public static void ApplyLineStyle(ILinkConnector line, IList<App.Model2.Extrusion> extrusions, ElementKind surface, double width, double pixelWidth, System.Drawing.Color color, double textureOffset, bool scaleWithScene)
		{
			line.SetParameters(width, EvlaRex.LineStyle.Solid, (uint)color.ToArgb(), extrusions, pixelWidth, surface, 0d, textureOffset, scaleWithScene);
		}

		/// <summary>The box round the link's begin node, interior points and end node.</summary>
		public AldaLix.AxisAlignedBox BoundingBox
		{
			get
			{
				AldaLix.AxisAlignedBox box = new AldaLix.AxisAlignedBox();
				foreach (Engine.Location2 point in link.AllPoints())
				{
					box.Merge(GeometryConverter.FromEqVector(point));
				}
				return box;
			}
		}

		#endregion IDisplayContainer

		#region Changes of the link

		// The line is drawn again from the link's points on each update of its display, so the
		// graphic holds nothing to refresh, rebuild, restore or apply: the view's change notice that
		// follows these calls redraws it.

		public void Refresh()
		{
		}

		public void Rebuild()
		{
		}

		public void Restore()
		{
		}

		/// <summary>The link was resized (ObjectView's flag notice for a link): the line follows the link's new points.</summary>
		public void Apply(App.Facility.FacilityModel.ObjectFlagEventArgs e)
		{
		}

		/// <summary>The link was renamed: the view is told the graphic changed.</summary>
		public void OnTextChanged(string oldName, string newName)
		{
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		#endregion Changes of the link

		#region IBreakpointable

		string IBreakpointable.GetBreakpointId()
		{
			return ((IBreakpointable)link).GetBreakpointId();
		}

		ExperimentRunner IBreakpointable.GetBreakpointState()
		{
			return ((IBreakpointable)link).GetBreakpointState();
		}

		public Breakpoint Breakpoint
		{
			get
			{
				return link.Breakpoint;
			}
		}

		public void SetBreakpoint()
		{
			link.SetBreakpoint();
		}

		public BindingPair ClearBreakpoint()
		{
			return link.ClearBreakpoint();
		}

		public void RestoreBreakpoint(BindingPair previousBreakpoint)
		{
			link.RestoreBreakpoint(previousBreakpoint);
		}

		public void OnBreakpointChanged()
		{
			link.OnBreakpointChanged();
		}

		#endregion IBreakpointable
	}
}
