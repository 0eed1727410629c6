using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Memory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Transporters;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ValueProviders;
using XmlHelper = Parsing.XmlHelper;
using LinkElement = App.Links.LinkElement;

namespace App.Containers
{
	internal class NetworkLink : BreakpointElement, ILinkObject, IIntelligentObject, IElementObject, IPropertyObject, IReselectNotifier
	{
		private EnumPropertyItem inputConstraintSource;

		private ExpressionProperty inputDistanceSource;

		private EnumPropertyItem outputConstraintSource;

		private EnumPropertyItem outputDistanceSource;

		private EnumPropertyItem forwardDistanceSource;

		private ExpressionProperty reverseDistanceSource;

		private ExpressionProperty facilityObject;

		private EnumPropertyItem startSpacingProperty;

		private EnumPropertyItem cellSpacingTypeProperty;

		private NumericProperty startNameProperty;

		private NumericProperty endNameProperty;

		private EnumPropertyItem autoAlignCellsProperty;

		private ExpressionProperty autoAlignOptionsProperty;

		private BooleanProperty lengthIsFixedProperty;

		private NumericProperty lengthProperty;

		private EnumPropertyItem crossSectionShapeProperty;

		private ExpressionProperty crossSectionHeightProperty;

		private LinkType linkType;

		public FacilityNode BeginNode;

		public FacilityNode EndNode;

		public Location2[] InteriorPoints;

		public DoubleVector3[] SegmentDirections;

		public int SegmentCount;

		private double totalLength;

		private double[] cumulativeLengths;

		private const int MaxDisplayedVertices = 50;

		private LinkVertexList vertexList;

		private LinkNetworkList networkList;

		public EnumPropertyItem GetInputConstraintSource()
		{
			return this.inputConstraintSource;
		}

		private void SetInputConstraintSource(EnumPropertyItem property)
		{
			this.inputConstraintSource = property;
		}

		public ExpressionProperty GetInputDistanceSource()
		{
			return this.inputDistanceSource;
		}

		private void SetInputDistanceSource(ExpressionProperty property)
		{
			this.inputDistanceSource = property;
		}

		public EnumPropertyItem GetOutputConstraintSource()
		{
			return this.outputConstraintSource;
		}

		private void SetOutputConstraintSource(EnumPropertyItem property)
		{
			this.outputConstraintSource = property;
		}

		public EnumPropertyItem GetOutputDistanceSource()
		{
			return this.outputDistanceSource;
		}

		private void SetOutputDistanceSource(EnumPropertyItem property)
		{
			this.outputDistanceSource = property;
		}

		public EnumPropertyItem GetForwardDistanceSource()
		{
			return this.forwardDistanceSource;
		}

		private void SetForwardDistanceSource(EnumPropertyItem property)
		{
			this.forwardDistanceSource = property;
		}

		public ExpressionProperty GetReverseDistanceSource()
		{
			return this.reverseDistanceSource;
		}

		private void SetReverseDistanceSource(ExpressionProperty property)
		{
			this.reverseDistanceSource = property;
		}

		public ExpressionProperty GetFacilityObject()
		{
			return this.facilityObject;
		}

		private void SetFacilityObject(ExpressionProperty property)
		{
			this.facilityObject = property;
		}

		public EnumPropertyItem StartSpacingProperty()
		{
			return this.startSpacingProperty;
		}

		private void SetStartSpacingProperty(EnumPropertyItem property)
		{
			this.startSpacingProperty = property;
		}

		public EnumPropertyItem CellSpacingTypeProperty()
		{
			return this.cellSpacingTypeProperty;
		}

		private void SetCellSpacingTypeProperty(EnumPropertyItem property)
		{
			this.cellSpacingTypeProperty = property;
		}

		public NumericProperty StartNameProperty()
		{
			return this.startNameProperty;
		}

		private void SetStartNameProperty(NumericProperty property)
		{
			this.startNameProperty = property;
		}

		public NumericProperty EndNameProperty()
		{
			return this.endNameProperty;
		}

		private void SetEndNameProperty(NumericProperty property)
		{
			this.endNameProperty = property;
		}

		public EnumPropertyItem AutoAlignCellsProperty()
		{
			return this.autoAlignCellsProperty;
		}

		private void SetAutoAlignCellsProperty(EnumPropertyItem property)
		{
			this.autoAlignCellsProperty = property;
		}

		public ExpressionProperty AutoAlignOptionsProperty()
		{
			return this.autoAlignOptionsProperty;
		}

		private void SetAutoAlignOptionsProperty(ExpressionProperty property)
		{
			this.autoAlignOptionsProperty = property;
		}

		public BooleanProperty LengthIsFixedProperty()
		{
			return this.lengthIsFixedProperty;
		}

		private void SetLengthIsFixedProperty(BooleanProperty property)
		{
			this.lengthIsFixedProperty = property;
		}

		public NumericProperty LengthProperty()
		{
			return this.lengthProperty;
		}

		private void SetLengthProperty(NumericProperty property)
		{
			this.lengthProperty = property;
		}

		public EnumPropertyItem CrossSectionShapeProperty()
		{
			return this.crossSectionShapeProperty;
		}

		private void SetCrossSectionShapeProperty(EnumPropertyItem property)
		{
			this.crossSectionShapeProperty = property;
		}

		public ExpressionProperty CrossSectionHeightProperty()
		{
			return this.crossSectionHeightProperty;
		}

		private void SetCrossSectionHeightProperty(ExpressionProperty property)
		{
			this.crossSectionHeightProperty = property;
		}

		public NetworkLink(LinkElement definition, string name, ElementScope scope) : base(definition, name, scope)
		{
			base.GetSizeState().SetHeight(definition.GetDefaultHeight());
			base.GetSizeState().SetWidth(definition.GetDefaultWidth());
		}

		/// <summary>
		/// The casts depend on this link's properties sitting in the property group in exactly this
		/// order after the base class properties. Reordering the definition's properties breaks
		/// every cast after the change.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			this.SetInputConstraintSource((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetInputDistanceSource((ExpressionProperty)base.propertyGroup[index++]);
			this.SetOutputConstraintSource((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetOutputDistanceSource((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetForwardDistanceSource((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetReverseDistanceSource((ExpressionProperty)base.propertyGroup[index++]);
			this.SetFacilityObject((ExpressionProperty)base.propertyGroup[index++]);
			this.SetStartSpacingProperty((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetCellSpacingTypeProperty((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetStartNameProperty((NumericProperty)base.propertyGroup[index++]);
			this.SetEndNameProperty((NumericProperty)base.propertyGroup[index++]);
			this.SetAutoAlignCellsProperty((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetAutoAlignOptionsProperty((ExpressionProperty)base.propertyGroup[index++]);
			this.SetLengthIsFixedProperty((BooleanProperty)base.propertyGroup[index++]);
			this.SetLengthProperty((NumericProperty)base.propertyGroup[index++]);
			this.SetCrossSectionShapeProperty((EnumPropertyItem)base.propertyGroup[index++]);
			this.SetCrossSectionHeightProperty((ExpressionProperty)base.propertyGroup[index++]);
			return index;
		}

		public LinkType LinkType()
		{
			return this.linkType;
		}

		private void SetLinkType(LinkType value)
		{
			this.linkType = value;
		}

		protected override bool ShowPositionAndOrientationProperties
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether the ListIndex property should be visible on a Property Editor for this structural fixed object. ListIndex property is not visible in Link properties.
		/// </summary>
		protected override bool ShowSizeListIndex
		{
			get
			{
				return false;
			}
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace runSpace, SimulationRun run)
		{
			return new LinkRuntime(runSpace, run, this);
		}

		/// <summary>
		/// Items are taken from the movement queue until B() returns null, and each traveler's A()
		/// is called before the base class drops the run space.
		/// </summary>
		public override void RemoveExistingRunSpace(ObjectRunSpace runSpace)
		{
			LinkRuntime runtime = GetRunSpace(runSpace) as LinkRuntime;
			// The movement schedule is cancelled first, so no pending movement event runs while
			// the queue is being emptied.
			runtime.CancelMovementSchedule();
			while (true)
			{
				QueueItem<EdgeNode> item = runtime.MovementItems().First();
				if (item == null)
				{
					break;
				}
				TravelingEntity traveler = item.E().GetEntity();
				((Agent2)traveler).GetHierarchicalDisplayName().A((Agent2)traveler, null, true);
			}
			base.RemoveExistingRunSpace(runSpace);
		}

		/// <summary>
		/// Changes are ignored while loading or when the link has no parent. A new literal input
		/// constraint changes the link type and removes the link from the parent; a reference value
		/// leaves both unchanged.
		/// </summary>
		/// <summary>
		/// The object reference property that made the link (an owner's auto-created default
		/// reference, which names the link in the owner's row): the link writes its length and
		/// vertices back to that row and takes its vertices as the row's columns allow. Null for a
		/// link no such property made.
		/// </summary>
		public ObjectNameProperty GetCreatingProperty()
		{
			return ObjectNameProperty.For(this);
		}

		/// <summary>
		/// The run the link is shown for: its model's (the run an object host falls back to when
		/// none is attached); null for a link on no model.
		/// </summary>
		public AddInRegistry.ExperimentRunner ActiveModel => this.Parent?.Runtime;

		/// <summary>The object that holds the link, when one that takes notice of its links holds it (FacilityModel.RemoveLink); a link stands in its model.</summary>
		public IObjectContainer GetContainer() => null;

		public override object PropertyUpdated(PropertyInstance property, bool isLoading, object value)
		{
			if (this.Parent != null && !isLoading)
			{
				if (property == this.GetInputConstraintSource() && !this.GetInputConstraintSource().IsAReference())
				{
					this.SetLinkType((LinkType)this.GetInputConstraintSource().GetEnumValue(null, null));
					this.Parent.RemoveLink(this);
				}
				else if (property == this.LengthProperty() && !this.LengthProperty().IsAReference())
				{
					this.GetCreatingProperty()?.OnLinkLengthChanged(this);
				}
			}
			return base.PropertyUpdated(property, isLoading, value);
		}

		/// <summary>
		/// Retrieves the network elements that use the link. When a run space is active and requested, the elements are taken from it.
		/// </summary>
		public List<NetworkElementInstance> LinkedElementsWithRunSpace(bool useRunSpace = true)
		{
			// Run space data is used only when a root run space exists and the parent's runtime is
			// active; otherwise the parent's attachments are scanned.
			LinkRuntime runtime = null;
			if (useRunSpace)
			{
				if (this.Parent?.Runtime?.DtE != null && this.Parent.IsRuntimeActive())
				{
					runtime = GetRunSpace(this.Parent.Runtime.DtE.GetRootRunSpace()) as LinkRuntime;
				}
			}
			if (runtime != null)
			{
				return runtime.IsSizeBindingPending().Select((NetworkRunSpace listener) => listener.MyElementInstance as NetworkElementInstance).ToList<NetworkElementInstance>();
			}
			List<NetworkElementInstance> list = new List<NetworkElementInstance>();
			if (this.Parent == null)
			{
				return list;
			}
			foreach (NetworkElementInstance element in this.Parent.Attachments)
			{
				if (element.ContainsLink(this))
				{
					list.Add(element);
				}
			}
			return list;
		}

		public void RefreshTravelerLocations(FacilityModel model)
		{
			if (model.Runtime != null && model.IsRuntimeActive())
			{
				ObjectRunSpace rootRunSpace = model.Runtime.DtE.GetRootRunSpace();
				if (rootRunSpace != null)
				{
					this.UpdateTravelerLocations(rootRunSpace);
				}
			}
		}

		/// <summary>
		/// BuildRunTimeData always rebuilds here; the run space is only passed in when a runtime is
		/// active.
		/// </summary>
		public void RefreshRunSpaces()
		{
			LinkRuntime runtime = null;
			if (this.Parent?.Runtime != null && this.Parent.IsRuntimeActive())
			{
				runtime = GetRunSpace(this.Parent.Runtime.DtE.GetRootRunSpace()) as LinkRuntime;
			}
			this.BuildRunTimeData(runtime, true);
			this.Parent?.AddLink(this);
		}

		/// <summary>
		/// A NaN component means "leave unchanged". Setting the length also turns the fixed-length
		/// flag off, so the given length is used as the logical length.
		/// </summary>
		public void ApplySize(ObjectSize size)
		{
			ObjectSize currentSize = base.GetObjectSize();
			bool changed = false;
			if (!double.IsNaN(size.Width))
			{
				currentSize.Width = size.Width;
				changed = true;
			}
			if (!double.IsNaN(size.Height))
			{
				currentSize.Height = size.Height;
				changed = true;
			}
			if (changed)
			{
				base.A(currentSize.Length, currentSize.Width, currentSize.Height);
			}
			if (!double.IsNaN(size.Length))
			{
				this.LengthProperty().HXJ = size.Length.ToString();
				this.LengthIsFixedProperty().HXJ = "False";
			}
		}

		/// <summary>
		/// Sets the vertex at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="location">The coordinates in the local coordinate system.</param>
		public void SetInteriorPoint(int index, Location2 location)
		{
			// While an existing point is replaced, the new location first goes through GetCreatingProperty().CombineVertex with
			// the old location for that index.
			if (this.GetCreatingProperty() != null && this.InteriorPoints != null && index < this.InteriorPoints.Length)
			{
				location = this.GetCreatingProperty().CombineVertex(index, location, this.InteriorPoints[index]);
			}
			// An index past the end grows the array to index + 1. Any gap slots between the old
			// end and the index keep the default location.
			if (this.InteriorPoints == null || this.InteriorPoints.Length - 1 < index)
			{
				Location2[] points = new Location2[index + 1];
				this.InteriorPoints?.CopyTo(points, 0);
				this.InteriorPoints = points;
			}
			this.InteriorPoints[index] = location.Copy();
			this.GetCreatingProperty()?.OnLinkVerticesChanged(this);
			this.RefreshRunSpaces();
		}

		/// <summary>
		/// Sets the interior vertices in the specified array.
		/// </summary>
		/// <param name="locations">A list of coordinates in the local coordinate system. If list is empty, then the link will be straight between the start and end.</param>
		public void SetInteriorPoints(Location2[] locations)
		{
			bool countChanged = false;
			// When GetCreatingProperty() exists and returns false for the new points, nothing changes.
			if (this.GetCreatingProperty()?.CanTakeVertices(locations) == false)
			{
				return;
			}
			// Going from no points to an empty array is not a count change, because both leave the
			// link straight.
			if ((this.InteriorPoints == null && locations != null && locations.Length != 0) || (this.InteriorPoints != null && locations == null) || (this.InteriorPoints != null && locations != null && this.InteriorPoints.Length != locations.Length))
			{
				countChanged = true;
			}
			// Null and empty both clear the points, making the link one straight segment.
			if (locations == null || locations.Length == 0)
			{
				this.InteriorPoints = null;
			}
			else
			{
				// Adjusted values are written back into the caller's array before it is copied, so
				// the caller's array holds the adjusted locations afterwards.
				if (this.GetCreatingProperty() != null && this.InteriorPoints != null)
				{
					for (int i = 0; i < locations.Length && i < this.InteriorPoints.Length; i++)
					{
						Location2 newLocation = locations[i];
						Location2 oldLocation = this.InteriorPoints[i];
						newLocation = this.GetCreatingProperty().CombineVertex(i, newLocation, oldLocation);
						locations[i] = newLocation;
					}
				}
				if (this.InteriorPoints == null || this.InteriorPoints.Length != locations.Length)
				{
					this.InteriorPoints = new Location2[locations.Length];
				}
				locations.CopyTo(this.InteriorPoints, 0);
				for (int j = 0; j < this.InteriorPoints.Length; j++)
				{
					this.InteriorPoints[j] = this.InteriorPoints[j].Copy();
				}
			}
			// Clearing points that were already null neither refreshes nor reselects. A changed
			// point count also raises Reselect, so the grid rebuilds its vertex rows.
			if (this.InteriorPoints != null || countChanged)
			{
				this.GetCreatingProperty()?.OnLinkVerticesChanged(this);
				this.RefreshRunSpaces();
			}
			if (countChanged)
			{
				this.RaiseReselect();
			}
		}

		public void SetControlPoints(Location2[] locations)
		{
			this.SetInteriorPoints(locations);
		}

		public void A(Location2[] locations)
		{
			this.SetInteriorPoints(locations);
		}

		/// <summary>
		/// Unnormalized vector from the begin node to the first interior point, or to the end node
		/// when there are no interior points.
		/// </summary>
		public DoubleVector3 StartTangent()
		{
			Location2 location = this.EndNode.GRb;
			if (this.InteriorPoints != null && this.InteriorPoints.Length != 0)
			{
				location = this.InteriorPoints[0];
			}
			return location - this.BeginNode.GRb;
		}

		/// <summary>
		/// Unnormalized vector into the end node from the last interior point, or from the begin
		/// node when there are no interior points.
		/// </summary>
		public DoubleVector3 EndTangent()
		{
			Location2 location = this.BeginNode.GRb;
			if (this.InteriorPoints != null && this.InteriorPoints.Length != 0)
			{
				location = this.InteriorPoints[this.InteriorPoints.Length - 1];
			}
			return this.EndNode.GRb - location;
		}

		/// <summary>
		/// Gets the links that share the begin or end node with this link, including any incoming and outgoing links.
		/// </summary>
		public IEnumerable<NetworkLink> AllLinkedElements()
		{
			// A link that connects a node to itself appears once per matching list entry on each
			// node.
			return this.BeginNode.EnumerateLinks().Where((NetworkLink link) => link != this).Concat(this.EndNode.EnumerateLinks().Where((NetworkLink link) => link != this));
		}

		/// <summary>
		/// Appends to the node lists without removing any earlier membership, so it is meant only
		/// for a link that is not yet attached.
		/// </summary>
		public void SetNodes(FacilityNode begin, FacilityNode end)
		{
			this.BeginNode = begin;
			this.EndNode = end;
			this.BeginNode.OutboundLinkList.Add(this);
			this.EndNode.InboundLinkList.Add(this);
		}

		/// <summary>
		/// Resets the link to the provided start and end nodes. If previousData is the value returned by an earlier reset, the link keeps its former positions in the node link lists.
		/// </summary>
		public object ResetNodes(FacilityNode begin, FacilityNode end, object previousData, bool includeAutoCreated = false)
		{
			if (begin == null || end == null)
			{
				return null;
			}
			if (this.AutoCreated && !includeAutoCreated)
			{
				return null;
			}
			// The old nodes and list positions are captured before removal, so passing the
			// returned value back restores the link at its former indexes.
			Tuple<FacilityNode, int, FacilityNode, int> result = new Tuple<FacilityNode, int, FacilityNode, int>(this.BeginNode, this.BeginNode.OutboundLinkList.IndexOf(this), this.EndNode, this.EndNode.InboundLinkList.IndexOf(this));
			int outboundIndex = this.BeginNode.OutboundLinkList.IndexOf(this);
			if (outboundIndex != -1)
			{
				this.BeginNode.OutboundLinkList.RemoveAt(outboundIndex);
			}
			int inboundIndex = this.EndNode.InboundLinkList.IndexOf(this);
			if (inboundIndex != -1)
			{
				this.EndNode.InboundLinkList.RemoveAt(inboundIndex);
			}
			int previousOutboundIndex = -1;
			int previousInboundIndex = -1;
			Tuple<FacilityNode, int, FacilityNode, int> previous = previousData as Tuple<FacilityNode, int, FacilityNode, int>;
			if (previous != null)
			{
				previousOutboundIndex = previous.Item2;
				previousInboundIndex = previous.Item4;
			}
			this.BeginNode = begin;
			this.EndNode = end;
			// An index of -1, meaning not found or no previous data, appends; any other index
			// inserts at that position.
			if (previousOutboundIndex == -1)
			{
				this.BeginNode.OutboundLinkList.Add(this);
			}
			else
			{
				this.BeginNode.OutboundLinkList.Insert(previousOutboundIndex, this);
			}
			if (previousInboundIndex == -1)
			{
				this.EndNode.InboundLinkList.Add(this);
			}
			else
			{
				this.EndNode.InboundLinkList.Insert(previousInboundIndex, this);
			}
			this.RefreshRunSpaces();
			return result;
		}

		public object SetEndNodes(FacilityNode begin, FacilityNode end, object previousData, bool includeAutoCreated = false)
		{
			return this.ResetNodes(begin, end, previousData, includeAutoCreated);
		}

		public object A(FacilityNode begin, FacilityNode end, object previousData, bool includeAutoCreated = false)
		{
			return this.ResetNodes(begin, end, previousData, includeAutoCreated);
		}

		/// <summary>
		/// Calculates the run time data needed by elements that travel on the link.
		/// </summary>
		public void BuildRunTimeData(LinkRuntime runtime = null, bool rebuild = true)
		{
			// Layout: segment 0 runs from the begin node to interior point 0, segment i from
			// interior point i-1 to interior point i, and the last segment from the last interior
			// point to the end node. CumulativeLengths[i] is the distance from the begin node to
			// the end of segment i.
			if (rebuild)
			{
				this.SetTotalLength(0.0);
				this.SegmentCount = 1;
				// SegmentCount is always the number of interior points plus one, so a link with no
				// bend points has exactly one segment.
				if (this.InteriorPoints != null && this.InteriorPoints.Length != 0)
				{
					this.SegmentCount += this.InteriorPoints.Length;
				}
				this.SetCumulativeLengths(new double[this.SegmentCount]);
				this.SegmentDirections = new DoubleVector3[this.SegmentCount];
				if (this.SegmentCount == 1)
				{
					DoubleVector3 segment = this.EndNode.GRb - this.BeginNode.GRb;
					double length = segment.A();
					this.CumulativeLengths()[0] = length;
					this.SetTotalLength(length);
					// A zero-length segment leaves its direction at the default vector instead of
					// dividing by zero.
					if (length > 0.0)
					{
						this.SegmentDirections[0] = segment / length;
					}
				}
				else if (this.InteriorPoints != null)
				{
					DoubleVector3 segment2 = this.InteriorPoints[0] - this.BeginNode.GRb;
					double length2 = segment2.A();
					this.CumulativeLengths()[0] = length2;
					this.SetTotalLength(length2);
					if (length2 > 0.0)
					{
						this.SegmentDirections[0] = segment2 / length2;
					}
					// The last segment's length is added to the total here, but its cumulative
					// slot is not set in this block; the entry is written from the rounded total
					// after the loop.
					int lastPoint = this.InteriorPoints.Length - 1;
					segment2 = this.EndNode.GRb - this.InteriorPoints[lastPoint];
					length2 = segment2.A();
					this.SetTotalLength(this.TotalLength() + length2);
					if (length2 > 0.0)
					{
						this.SegmentDirections[this.InteriorPoints.Length] = segment2 / length2;
					}
					// Worked example: begin (0,0,0), interior (3,0,0) and (3,4,0), end (6,4,0)
					// give segment lengths 3, 4 and 3, cumulative lengths [3, 7, 10] and a total
					// of 10.
					if (lastPoint > 0)
					{
						int i = 0;
						while (i < lastPoint)
						{
							segment2 = this.InteriorPoints[i + 1] - this.InteriorPoints[i];
							length2 = segment2.A();
							this.SetTotalLength(this.TotalLength() + length2);
							this.CumulativeLengths()[i + 1] = this.CumulativeLengths()[i] + length2;
							if (length2 > 0.0)
							{
								this.SegmentDirections[i + 1] = segment2 / length2;
							}
							i++;
						}
					}
				}
				// The total is rounded to two decimals, and the last cumulative entry is set to
				// that rounded value, so a distance equal to the total always falls in the last
				// segment.
				this.SetTotalLength(Math.Round(this.TotalLength(), 2));
				if (this.SegmentCount > 0)
				{
					this.CumulativeLengths()[this.SegmentCount - 1] = this.TotalLength();
				}
				base.GetSizeState().SetLength(this.TotalLength());
			}
			if (runtime != null)
			{
				// A fixed length uses the geometric cumulative lengths directly. Otherwise every
				// cumulative length is scaled so the last one equals the logical length.
				if (this.LengthIsFixedProperty().A(runtime, runtime.ParentObjectRunSpace2))
				{
					((ObjectRunSpace)runtime).SetMaximumSize(this.TotalLength());
					runtime.SetCumulativeDistances(this.CumulativeLengths());
				}
				else
				{
					double logicalLength = (double)this.LengthProperty().F(runtime, runtime.ParentObjectRunSpace2);
					double[] distances = new double[this.SegmentCount];
					// Example: cumulative [3, 7, 10] with a logical length of 20 gives scale 2 and
					// distances [6, 14, 20]. A total length of zero makes this scale infinite or
					// NaN.
					double scale = logicalLength / this.TotalLength();
					for (int j = 0; j < this.SegmentCount; j++)
					{
						distances[j] = this.CumulativeLengths()[j] * scale;
					}
					((ObjectRunSpace)runtime).SetMaximumSize(logicalLength);
					runtime.SetCumulativeDistances(distances);
				}
			}
		}

		public void A(LinkRuntime runtime, bool rebuild)
		{
			this.BuildRunTimeData(runtime, rebuild);
		}

		/// <summary>
		/// The processed length of link in meters. BuildRunTimeData must be called first to build this.
		/// </summary>
		public double TotalLength()
		{
			return this.totalLength;
		}

		private void SetTotalLength(double value)
		{
			this.totalLength = value;
		}

		/// <summary>
		/// The cumulative length at the end of each segment of the link.
		/// </summary>
		public double[] CumulativeLengths()
		{
			return this.cumulativeLengths;
		}

		private void SetCumulativeLengths(double[] value)
		{
			this.cumulativeLengths = value;
		}

		/// <summary>
		/// Returns the first segment whose cumulative end distance is greater than the given
		/// distance, clamped to the last segment. With distances [3, 7, 10], distance 2 gives 0,
		/// distance 3 gives 1, and distance 10 or more gives 2.
		/// </summary>
		private int GetSegmentIndex(double distance, LinkRuntime runtime)
		{
			int index = 0;
			while (index < this.SegmentCount && distance >= runtime.CumulativeDistances()[index])
			{
				index++;
			}
			return Math.Min(index, this.SegmentCount - 1);
		}

		/// <summary>
		/// The fraction along a segment comes from the run space distances, which may be scaled,
		/// and is then applied to the geometric segment length, so a scaled link still maps onto
		/// its drawn shape. The returned direction is the unnormalized segment vector.
		/// </summary>
		private Tuple<Location2, DoubleVector3> GetLocationAndDirection(double distance, LinkRuntime runtime)
		{
			int index = this.GetSegmentIndex(distance, runtime);
			DoubleVector3 segment = default(DoubleVector3);
			if (index == 0)
			{
				if (this.InteriorPoints == null)
				{
					segment = this.EndNode.GRb - this.BeginNode.GRb;
				}
				else
				{
					segment = this.InteriorPoints[0] - this.BeginNode.GRb;
				}
				double length = segment.A();
				// Example: with distances [6, 14, 20] and a first segment 3 long, distance 3 gives
				// fraction 0.5 and a point 1.5 from the begin node.
				double fraction = distance / runtime.CumulativeDistances()[0];
				return new Tuple<Location2, DoubleVector3>(this.BeginNode.GRb + segment.B() * (length * fraction), segment);
			}
			if (index >= this.SegmentCount - 1)
			{
				segment = this.EndNode.GRb - this.InteriorPoints[this.InteriorPoints.Length - 1];
				double length2 = segment.A();
				// This branch needs interior points when SegmentCount is above one; with one
				// segment, index 0 is always taken above.
				double fraction2 = (distance - runtime.CumulativeDistances()[this.SegmentCount - 2]) / (runtime.CumulativeDistances()[this.SegmentCount - 1] - runtime.CumulativeDistances()[this.SegmentCount - 2]);
				return new Tuple<Location2, DoubleVector3>(this.InteriorPoints[this.InteriorPoints.Length - 1] + segment.B() * (length2 * fraction2), segment);
			}
			segment = this.InteriorPoints[index] - this.InteriorPoints[index - 1];
			double length3 = segment.A();
			double fraction3 = (distance - runtime.CumulativeDistances()[index - 1]) / (runtime.CumulativeDistances()[index] - runtime.CumulativeDistances()[index - 1]);
			return new Tuple<Location2, DoubleVector3>(this.InteriorPoints[index - 1] + segment.B() * (length3 * fraction3), segment);
		}

		/// <summary>
		/// Converts a distance on the link to a location using the cumulative distances of the run space.
		/// </summary>
		public Location2 GetLocationAt(double distance, LinkRuntime runtime)
		{
			return this.GetLocationAndDirection(distance, runtime).Item1;
		}

		/// <summary>
		/// Converts a distance on the link to a direction using the cumulative distances of the run space.
		/// </summary>
		public DoubleVector3 GetDirectionAt(double distance, LinkRuntime runtime)
		{
			return this.GetLocationAndDirection(distance, runtime).Item2;
		}

		/// <summary>
		/// Returns the interior vertices passed between two distances on the link, moved by the given offset.
		/// </summary>
		public IEnumerable<Location2> GetInteriorPointsBetween(double startDistance, double endDistance, DoubleVector3 offset, LinkRuntime runtime)
		{
			int startIndex = this.GetSegmentIndex(startDistance, runtime);
			int endIndex = this.GetSegmentIndex(endDistance, runtime);
			if (startIndex != endIndex)
			{
				if (startIndex < endIndex)
				{
					int i = startIndex;
					while (i < endIndex)
					{
						yield return this.InteriorPoints[i] + offset;
						i++;
					}
				}
				else
				{
					int j = startIndex - 1;
					while (j >= endIndex)
					{
						yield return this.InteriorPoints[j] + offset;
						j--;
					}
				}
			}
		}

		public Location2 B(double distance, LinkRuntime runtime)
		{
			return this.GetLocationAt(distance, runtime);
		}

		public DoubleVector3 b(double distance, LinkRuntime runtime)
		{
			return this.GetDirectionAt(distance, runtime);
		}

		public IEnumerable<Location2> A(double startDistance, double endDistance, DoubleVector3 offset, LinkRuntime runtime)
		{
			return this.GetInteriorPointsBetween(startDistance, endDistance, offset, runtime);
		}

		/// <summary>
		/// Returns the begin node location, the interior vertices and the end node location.
		/// </summary>
		public IEnumerable<Location2> AllPoints()
		{
			yield return this.BeginNode.GRb;
			if (this.InteriorPoints != null)
			{
				Location2[] points = this.InteriorPoints;
				int i = 0;
				while (i < points.Length)
				{
					yield return points[i];
					i++;
				}
			}
			yield return this.EndNode.GRb;
		}

		/// <summary>
		/// Calls a delegate for all moving elements on this link. The delegate receives the traveler, its center location, its direction and its track points.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">Thrown if the run space or the handler is null.</exception>
		public void ForEachTraveler(ObjectRunSpace runSpace, NetworkLink.LinkVisitHandler handler, DoubleVector3 offset, Func<Agent2, bool> useEdgeDirection = null)
		{
			if (runSpace == null || handler == null)
			{
				throw new ArgumentNullException();
			}
			if (this.Parent == null)
			{
				return;
			}
			LinkRuntime runtime = (LinkRuntime)GetRunSpace(runSpace);
			_ = (double)this.LengthIsFixedProperty().F(null, runSpace);
			// A link with a maximum size of zero or less draws no travelers, which also avoids
			// dividing by that size.
			if (((ObjectRunSpace)runtime).GetMaximumSize() > 0.0)
			{
				for (QueueItem<EdgeNode> item = runtime.MovementItems().Last(); item != null; item = item.GetPrevious())
				{
					if (item.E().GetEdgeType() == TravelerEdgeType.LeadingEdge)
					{
						TravelingEntity traveler = item.E().GetEntity();
						Location2 frontEdgeLocation = traveler.FrontEdgeLocation;
						DoubleVector3 direction = frontEdgeLocation - traveler.BackEdgeLocation;
						// When the predicate returns false, the front-edge direction is used
						// instead of the back-to-front vector, and it is flipped when the
						// traveler's BZ() is true.
						if (useEdgeDirection != null && !useEdgeDirection(traveler))
						{
							direction = traveler.FrontEdgeDirection;
							if (traveler.IsTurnedAround())
							{
								direction = -direction;
							}
						}
						TransporterRunSpace transporter = traveler as TransporterRunSpace;
						// A transporter whose bj() is another link's run space is skipped here, so
						// it is not drawn on this link.
						if (transporter == null || transporter.bj() == runtime)
						{
							// The center lies half the traveler's size behind its front edge along
							// the unit direction; for a size of 2.0 the center is 1.0 behind the
							// front edge.
							Location2 location = frontEdgeLocation - direction.B() * (double)((float)(((ObjectRunSpace)traveler).GetMaximumSize() / 2.0));
							handler(traveler, location, direction, traveler.GetSegmentLocations(offset));
						}
					}
				}
			}
		}

		public void VisitAgents(ObjectRunSpace runSpace, NetworkLink.LinkVisitHandler handler, DoubleVector3 offset, Func<Agent2, bool> useEdgeDirection = null)
		{
			this.ForEachTraveler(runSpace, handler, offset, useEdgeDirection);
		}

		/// <summary>
		/// Updates the location of the elements that are moving on the link.
		/// </summary>
		public void UpdateTravelerLocations(ObjectRunSpace runSpace)
		{
			if (runSpace == null)
			{
				return;
			}
			LinkRuntime runtime = (LinkRuntime)GetRunSpace(runSpace);
			if (((ObjectRunSpace)runtime).GetMaximumSize() <= 0.0)
			{
				return;
			}
			int lastSegment = this.SegmentCount - 1;
			FacilityNode exitNode;
			int exitSegment;
			DoubleVector3 exitDirection;
			// The exit node, segment and direction depend on the traffic direction. Going toward
			// the begin node, the exit direction is the negated first-segment direction.
			if (runtime.CurrentTrafficDirection() == TrafficDirection.Forward)
			{
				exitNode = this.EndNode;
				exitSegment = this.SegmentCount - 1;
				exitDirection = this.SegmentDirections[exitSegment];
			}
			else
			{
				exitNode = this.BeginNode;
				exitSegment = 0;
				exitDirection = new DoubleVector3(-this.SegmentDirections[0].bGL, -this.SegmentDirections[0].bGl, -this.SegmentDirections[0].bGM);
			}
			QueueItem<EdgeNode> item = runtime.MovementItems().Last();
			while (item != null)
			{
				if (item.E().GetEdgeType() == TravelerEdgeType.LeadingEdge)
				{
					TravelingEntity traveler = item.E().GetEntity();
					if (traveler.IsAtEndOfLink())
					{
						((Agent2)traveler).IsReportable().SetLevel(((ObjectRunSpace)runtime).GetMaximumSize());
						traveler.linkIndex = exitSegment;
						((Agent2)traveler).IsReportable().a(exitDirection);
						((Agent2)traveler).IsReportable().a(exitNode.GRb);
					}
					else
					{
						// The fraction is the traveler's progress over the run space maximum size,
						// measured from the entry end in either direction.
						double fraction = ((Agent2)traveler).IsReportable().Level() / ((ObjectRunSpace)runtime).GetMaximumSize();
						// A traveler that has reached or passed the end is pinned to the exit
						// node, and a movement event is taken from its context, stamped, processed
						// by this link and handed back.
						if (fraction >= 1.0)
						{
							((Agent2)traveler).IsReportable().SetLevel(((ObjectRunSpace)runtime).GetMaximumSize());
							traveler.linkIndex = exitSegment;
							((Agent2)traveler).IsReportable().a(exitDirection);
							((Agent2)traveler).IsReportable().a(exitNode.GRb);
							ScheduledItem movementEvent = ((ElementRunSpace)traveler).GetRunSpaceContext().GetModelRecord().A();
							movementEvent.State(traveler.GetIsInitialized());
							runtime.ProcessMovementEvent(movementEvent);
							((ElementRunSpace)traveler).GetRunSpaceContext().GetModelRecord().A(movementEvent);
						}
						else
						{
							int segment;
							double segmentFraction;
							Location2 segmentStart;
							Location2 segmentEnd;
							if (runtime.CurrentTrafficDirection() == TrafficDirection.Forward)
							{
								segment = 0;
								// Segments are searched by comparing the fraction with each
								// cumulative distance divided by the maximum size. The search
								// stops at the last segment, so rounding cannot run past it.
								while (fraction >= runtime.CumulativeDistances()[segment] / ((ObjectRunSpace)runtime).GetMaximumSize() && segment < lastSegment)
								{
									segment++;
								}
								if (segment == 0)
								{
									segmentFraction = fraction / (runtime.CumulativeDistances()[segment] / ((ObjectRunSpace)runtime).GetMaximumSize());
									segmentStart = this.BeginNode.GRb;
									if (this.SegmentCount > 1)
									{
										segmentEnd = this.InteriorPoints[0];
									}
									else
									{
										segmentEnd = this.EndNode.GRb;
									}
								}
								else
								{
									segmentFraction = (fraction - runtime.CumulativeDistances()[segment - 1] / ((ObjectRunSpace)runtime).GetMaximumSize()) / ((runtime.CumulativeDistances()[segment] - runtime.CumulativeDistances()[segment - 1]) / ((ObjectRunSpace)runtime).GetMaximumSize());
									segmentStart = this.InteriorPoints[segment - 1];
									if (segment < this.SegmentCount - 1)
									{
										segmentEnd = this.InteriorPoints[segment];
									}
									else
									{
										segmentEnd = this.EndNode.GRb;
									}
								}
							}
							else if (this.SegmentCount == 1)
							{
								segment = 0;
								segmentFraction = fraction;
								segmentStart = this.EndNode.GRb;
								segmentEnd = this.BeginNode.GRb;
							}
							else
							{
								segment = this.SegmentCount - 1;
								// In reverse, progress is measured from the end node, so segment k
								// begins at fraction (max - cumulative[k]) / max. Example: with
								// distances [3, 7, 10], fraction 0.5 gives a remaining distance of
								// 5, which lies in segment 1, running from interior point 1 toward
								// interior point 0.
								while (segment > 0 && fraction >= (((ObjectRunSpace)runtime).GetMaximumSize() - runtime.CumulativeDistances()[segment - 1]) / ((ObjectRunSpace)runtime).GetMaximumSize())
								{
									segment--;
								}
								if (segment == 0)
								{
									segmentFraction = (fraction - (((ObjectRunSpace)runtime).GetMaximumSize() - runtime.CumulativeDistances()[0]) / ((ObjectRunSpace)runtime).GetMaximumSize()) / (runtime.CumulativeDistances()[0] / ((ObjectRunSpace)runtime).GetMaximumSize());
									segmentStart = this.InteriorPoints[0];
									segmentEnd = this.BeginNode.GRb;
								}
								else
								{
									segmentFraction = (fraction - (((ObjectRunSpace)runtime).GetMaximumSize() - runtime.CumulativeDistances()[segment]) / ((ObjectRunSpace)runtime).GetMaximumSize()) / ((runtime.CumulativeDistances()[segment] - runtime.CumulativeDistances()[segment - 1]) / ((ObjectRunSpace)runtime).GetMaximumSize());
									if (segment < this.SegmentCount - 1)
									{
										segmentStart = this.InteriorPoints[segment];
									}
									else
									{
										segmentStart = this.EndNode.GRb;
									}
									if (segment > 0)
									{
										segmentEnd = this.InteriorPoints[segment - 1];
									}
									else
									{
										segmentEnd = this.BeginNode.GRb;
									}
								}
							}
							// Linear interpolation between the segment end points. The direction
							// is normalized here, unlike the vectors from GetLocationAndDirection.
							Location2 location = segmentStart + (segmentEnd - segmentStart) * segmentFraction;
							DoubleVector3 direction = segmentEnd - segmentStart;
							direction = direction.B();
							traveler.linkIndex = segment;
							((Agent2)traveler).IsReportable().SetPoint(direction);
							((Agent2)traveler).IsReportable().SetVector(location);
							if (traveler.IsMoving())
							{
								runtime.GetHierarchicalNameWithDisplay().a(((ObjectRunSpace)runtime).GetMaximumSize() - ((Agent2)traveler).IsReportable().Level(), -((Agent2)traveler).IsReportable().j());
							}
						}
					}
					// RescheduleHeadCrossing() and RescheduleTailCrossing() run for every front-edge traveler, whether it was pinned to
					// the exit or placed along the link.
					traveler.RescheduleHeadCrossing();
					traveler.RescheduleTailCrossing();
				}
				item = item.GetPrevious();
			}
		}

		public event Action<IGridObject> Reselect;

		private void RaiseReselect()
		{
			this.Reselect?.Invoke(this);
		}

		/// <summary>
		/// Callers must check that InteriorPoints is not null first.
		/// </summary>
		private string GetVerticesSummary()
		{
			return string.Format("{0} Vertices", this.InteriorPoints.Length);
		}

		private string GetVertexText(int index)
		{
			if (index >= 0 && index < this.InteriorPoints.Length)
			{
				return string.Format(ResourceStrings.Ur(), this.InteriorPoints[index].biE, this.InteriorPoints[index].bie, this.InteriorPoints[index].biF);
			}
			return string.Empty;
		}

		/// <summary>
		/// Only the first 50 vertices get rows; one extra row reports how many are left out.
		/// </summary>
		public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
		{
			base.GetGridPropertyItemList(items, context);
			if (this.InteriorPoints != null && this.InteriorPoints.Length != 0)
			{
				PropertyGridItem category = items.AddCategory(ResourceStrings.Dn());
				PropertyGridItem summaryItem = new PropertyGridItem(ResourceStrings.aYc(), category, GetVerticesSummary(), GetVerticesSummary(), PropertyGridFeel.none, ResourceStrings.aYD(), new GridPropertyBase<string>(new Func<string>(() => this.GetVerticesSummary()), null, null, null, null, null, null, null, null));
				summaryItem.SetReadOnly(true);
				PropertyGridItem verticesItem = summaryItem;
				items.Add(verticesItem);
				for (int i = 0; i < Math.Min(MaxDisplayedVertices, this.InteriorPoints.Length); i++)
				{
					PropertyGridItem pointItem = new PropertyGridItem(string.Format(ResourceStrings.aYC(), i + 1), verticesItem, this.GetVertexText(i), this.GetVertexText(i), PropertyGridFeel.none, ResourceStrings.aYb(), new VertexTextProperty(this, i));
					pointItem.SetReadOnly(true);
					PropertyGridItem item = pointItem;
					items.Add(item);
					items.Add(new PropertyGridItem(ResourceStrings.US(), item, this.InteriorPoints[i].biE, this.InteriorPoints[i].biE, PropertyGridFeel.none, ResourceStrings.Us(), new VertexCoordinateProperty(this, i, (Location2 point, double value) => new Location2(value, point.bie, point.biF), (Location2 point) => point.biE)));
					items.Add(new PropertyGridItem(ResourceStrings.UT(), item, this.InteriorPoints[i].bie, this.InteriorPoints[i].bie, PropertyGridFeel.none, ResourceStrings.Ut(), new VertexCoordinateProperty(this, i, (Location2 point, double value) => new Location2(point.biE, value, point.biF), (Location2 point) => point.bie)));
					items.Add(new PropertyGridItem(ResourceStrings.UU(), item, this.InteriorPoints[i].biF, this.InteriorPoints[i].biF, PropertyGridFeel.none, ResourceStrings.Uu(), new VertexCoordinateProperty(this, i, (Location2 point, double value) => new Location2(point.biE, point.bie, value), (Location2 point) => point.biF)));
				}
				if (this.InteriorPoints.Length > MaxDisplayedVertices)
				{
					GridItemList list = items;
					PropertyGridItem moreItem = new PropertyGridItem(string.Format(ResourceStrings.Xs(), this.InteriorPoints.Length - MaxDisplayedVertices), verticesItem, string.Empty, string.Empty, PropertyGridFeel.edit, string.Empty, null);
					moreItem.SetReadOnly(true);
					list.Add(moreItem);
				}
			}
			// When the ObjectReferenceProperty reached through GetCreatingProperty().Bv() has length text, the
			// fixed-length row gets a(true).
			if (!string.IsNullOrWhiteSpace((this.GetCreatingProperty()?.Bv() as ObjectReferenceProperty)?.GetLengthText()))
			{
				PropertyGridItem lengthItem = items.Find((PropertyGridItem gridItem) => gridItem.Cmf == this.LengthIsFixedProperty().Name);
				if (lengthItem != null)
				{
					lengthItem.SetReadOnly(true);
				}
			}
			return items;
		}

		/// <summary>
		/// A node that cannot be found by name stays the old node object, but the link has already
		/// been removed from that node's list.
		/// </summary>
		internal void RebindNodes(FacilityModel model)
		{
			this.BeginNode.OutboundLinkList.Remove(this);
			FacilityNode node = model.FindNodeByName(this.BeginNode.Name);
			if (node != null)
			{
				this.BeginNode = node;
				this.BeginNode.OutboundLinkList.Add(this);
			}
			this.EndNode.InboundLinkList.Remove(this);
			node = model.FindNodeByName(this.EndNode.Name);
			if (node != null)
			{
				this.EndNode = node;
				this.EndNode.InboundLinkList.Add(this);
			}
		}

		internal void DetachFromNodes()
		{
			this.BeginNode.OutboundLinkList.Remove(this);
			this.EndNode.InboundLinkList.Remove(this);
		}

		/// <summary>
		/// The type of the element when used for Wizard AddModelObject AutoComplete
		/// </summary>
		public override AutoCompleteChoiceType AutoCompleteChoiceType
		{
			get
			{
				return AutoCompleteChoiceType.LinkInstance;
			}
		}

		public override ColorIndex AutoCompleteChoiceIconIndex
		{
			get
			{
				return ColorIndex.Member25;
			}
		}

		/// <summary>
		/// A load context whose L() is 15 or less gets these defaults before the base class applies
		/// its own.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			if (context.L() <= 15)
			{
				this.CellSpacingTypeProperty().HXJ = LinkCellSpacingType.ByLinearVelocity.ToString();
				this.AutoAlignCellsProperty().HXJ = LinkAutoAlignCellsOption.WithFirstEntity.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}

		/// <summary>
		/// An ILinkObject.
		/// </summary>
		public INodeObject Begin
		{
			get
			{
				return this.BeginNode;
			}
		}

		/// <summary>
		/// An ILinkObject.
		/// </summary>
		public INodeObject End
		{
			get
			{
				return this.EndNode;
			}
		}

		/// <summary>
		/// An ILinkObject.
		/// </summary>
		public ILinkVertices InteriorVertices
		{
			get
			{
				if (this.vertexList == null)
				{
					this.vertexList = new NetworkLink.LinkVertexList(this);
				}
				return this.vertexList;
			}
		}

		/// <summary>
		/// An ILinkObject.
		/// </summary>
		public ILinkNetworks Networks
		{
			get
			{
				if (this.networkList == null)
				{
					this.networkList = new NetworkLink.LinkNetworkList(this);
				}
				return this.networkList;
			}
		}

		/// <summary>
		/// This is a helper function for CreateFromXml, and converts the saved name of a node into the name used for the lookup when the load context requires a conversion.
		/// </summary>
		private static string ConvertLinkedName(string name, LoadContext context)
		{
			if (context.IsPastedContent())
			{
				if (FacilityNode.HasInstanceSeparator(name))
				{
					string[] parts = FacilityNode.SplitInstanceName(name);
					if (parts.Length == 2)
					{
						string converted = context.GetNewName(parts[1]);
						return FacilityNode.JoinInstanceName(parts[0], converted);
					}
				}
				else
				{
					return context.GetNewName(name);
				}
			}
			return name;
		}

		/// <summary>
		/// This is a helper function for reading the XML structural elements in a SIMO file.
		/// Links in the model are saved to the XML file by instance name, where attributes in the XML store the start and end node names. These attributes are used to look up the start and end nodes, which are needed to create the link.
		/// </summary>
		public static NetworkLink CreateFromXml(XmlReader reader, LoadContext context, LinkElement definition, FacilityModel model)
		{
			FacilityNode beginNode = null;
			FacilityNode endNode = null;
			string startName = reader.GetAttribute("Start");
			if (!string.IsNullOrEmpty(startName))
			{
				startName = NetworkLink.ConvertLinkedName(startName, context);
				beginNode = model.FindNodeByName(startName);
			}
			string endName = reader.GetAttribute("End");
			if (!string.IsNullOrEmpty(endName))
			{
				endName = NetworkLink.ConvertLinkedName(endName, context);
				endNode = model.FindNodeByName(endName);
			}
			NetworkLink result;
			if (beginNode != null && endNode != null)
			{
				result = model.AddConnector(definition, beginNode, endNode, ElementScope.Private, null);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Called by SaveToXML. This function saves attributes unique to this structural element instance.
		/// </summary>
		protected override void WriteAttributesToXml(XmlWriter writer, XmlWriteContext context)
		{
			base.WriteAttributesToXml(writer, context);
			XmlHelper.a(writer, "Start", this.BeginNode.InstanceName);
			XmlHelper.a(writer, "End", this.EndNode.InstanceName);
		}

		/// <summary>
		/// Called by SaveToXML. This function saves contained data of this structural element instance.
		/// </summary>
		protected override void WriteBodyToXml(XmlWriter writer, XmlWriteContext context)
		{
			base.WriteBodyToXml(writer, context);
			if (this.InteriorPoints != null && this.InteriorPoints.Length != 0)
			{
				writer.WriteStartElement("Points");
				Location2[] points = this.InteriorPoints;
				for (int i = 0; i < points.Length; i++)
				{
					Location2 point = points[i];
					writer.WriteStartElement("Point");
					XmlHelper.A(writer, "Location", point);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// True from the base means the base handled the element. Points are applied only when at
		/// least one was read, so an empty Points element leaves the current points.
		/// </summary>
		protected override bool ReadBodyFromXml(XmlReader reader, LoadContext context)
		{
			if (base.ReadBodyFromXml(reader, context))
			{
				return true;
			}
			List<Location2> points = new List<Location2>();
			bool result = XmlHelper.A(reader, "Points", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler((XmlReader pointsReader) => XmlHelper.A(reader, "Point", new XmlHelper.ElementReadAction((XmlReader pointReader) =>
			{
				Location2 point = default(Location2);
				// A Point without a Location is still added, as the default location.
				XmlHelper.A(pointReader, "Location", new Action<Location2>((Location2 location) => point = location));
				points.Add(point);
			}), (XmlHelper.ElementHandler)null)));
			if (points.Count > 0)
			{
				this.SetInteriorPoints(points.ToArray());
			}
			return result;
		}

		/// <summary>
		/// Links are attached to the network elements recorded for this instance name in the same
		/// parent. Segment data is built last, because the points read from the body are set by
		/// then.
		/// </summary>
		protected override void ReadFromXmlDone(XmlReader reader, LoadContext context, Dictionary<string, string> values)
		{
			base.ReadFromXmlDone(reader, context, values);
			IEnumerable<NetworkElementInstance> elements = context.GetNetworkElementsNamingLink(this.InstanceName);
			if (elements != null)
			{
				foreach (NetworkElementInstance element in from item in elements
				where item.Parent == this.Parent
				select item)
				{
					element.OnLinkAdded(this);
				}
			}
			this.BuildRunTimeData(null, true);
		}

		/// <summary>
		/// The actual shape type of the link.
		/// </summary>
		public LinkCrossSectionShape? CrossSectionShape()
		{
			LinkCrossSectionShape? result;
			if (this.CrossSectionShapeProperty().IsAReference())
			{
				result = default(LinkCrossSectionShape?);
			}
			else
			{
				result = new LinkCrossSectionShape?((LinkCrossSectionShape)this.CrossSectionShapeProperty().SelectedEnumValue);
			}
			return result;
		}

		/// <summary>
		/// Gets the approximation of the cross-section shape for the link's height, as points in a plane.
		/// </summary>
		public PointF[] CrossSectionPoints()
		{
			PointF[] result;
			if (this.CrossSectionShapeProperty().IsAReference())
			{
				result = null;
			}
			else
			{
				result = LinkElement.CrossSectionFactory.CreateCrossSection((LinkCrossSectionShape)this.CrossSectionShapeProperty().SelectedEnumValue, base.GetSizeState().GetWidth(), base.GetSizeState().GetHeight(), this.CrossSectionHeight()).ShapeApproximationForHeight(base.GetSizeState().GetHeight());
			}
			return result;
		}

		/// <summary>
		/// The height of the cross-section.
		/// </summary>
		public double CrossSectionHeight()
		{
			if (!this.CrossSectionHeightProperty().IsAReference())
			{
				double height = this.CrossSectionHeightProperty().bK();
				if (!double.IsNaN(height) && !double.IsInfinity(height) && height >= 0.0)
				{
					return height;
				}
			}
			return 0.5;
		}

		private class VertexTextProperty : GridPropertyBase<string>
		{
			public VertexTextProperty(NetworkLink owner, int index) : base(null, null, null, null, null, null, null, null, null)
			{
				this.Owner3 = owner;
				this.VertexIndex = index;
			}

			protected override string GetPropertyValue()
			{
				return this.Owner3.GetVertexText(this.VertexIndex);
			}

			private readonly int VertexIndex;

			private readonly NetworkLink Owner3;
		}

		private class VertexCoordinateProperty : GridPropertyBase<double>
		{
			public VertexCoordinateProperty(NetworkLink owner, int index, NetworkLink.CoordinateSetter setter, NetworkLink.CoordinateGetter getter) : base(null, null, null, null, null, null, null, null, null)
			{
				this.Owner4 = owner;
				this.VertexIndex2 = index;
				this.SetterFunction = setter;
				this.GetterFunction = getter;
			}

			protected override double GetPropertyValue()
			{
				double result;
				// An index outside the current points reads as 0 and ignores writes, since grid
				// rows can outlive a change in the point count.
				if (this.VertexIndex2 >= 0 && this.VertexIndex2 < this.Owner4.InteriorPoints.Length)
				{
					result = this.GetterFunction(this.Owner4.InteriorPoints[this.VertexIndex2]);
				}
				else
				{
					result = 0.0;
				}
				return result;
			}

			protected override void SetPropertyValue(double value)
			{
				if (this.VertexIndex2 >= 0 && this.VertexIndex2 < this.Owner4.InteriorPoints.Length)
				{
					this.Owner4.SetInteriorPoint(this.VertexIndex2, this.SetterFunction(this.Owner4.InteriorPoints[this.VertexIndex2], value));
				}
			}

			private readonly int VertexIndex2;

			private readonly NetworkLink Owner4;

			private readonly NetworkLink.CoordinateSetter SetterFunction;

			private readonly NetworkLink.CoordinateGetter GetterFunction;
		}

		private class LinkVertexList : ILinkVertices, IDorvetecCollection<FacilityLocation>, IEnumerable<FacilityLocation>, IEnumerable, IMutableDorvetecCollection<FacilityLocation>
		{
			internal LinkVertexList(NetworkLink owner)
			{
				this.Owner2 = owner;
			}

			/// <summary>
			/// Sets the location of a vertex at a specified index.
			/// </summary>
			/// <exception cref="T:System.ArgumentOutOfRangeException">index is not within the bounds of the collection.</exception>
			public void SetAt(int index, FacilityLocation location)
			{
				int count = (this.Owner2.InteriorPoints != null) ? this.Owner2.InteriorPoints.Length : 0;
				if (index < 0 || index > count)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				this.Owner2.SetInteriorPoint(index, (Location2)location);
			}

			/// <summary>
			/// Inserts the supplied element at the specified index.
			/// </summary>
			/// <exception cref="T:System.ArgumentOutOfRangeException">index is not within the bounds of the collection.</exception>
			public void InsertAt(int index, FacilityLocation location)
			{
				int count = (this.Owner2.InteriorPoints != null) ? this.Owner2.InteriorPoints.Length : 0;
				if (index < 0 || index > count)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				// Every insert or remove rebuilds the whole array through SetInteriorPoints, so
				// point adjustment, refresh and Reselect all apply.
				List<Location2> list = (this.Owner2.InteriorPoints == null) ? new List<Location2>() : this.Owner2.InteriorPoints.ToList<Location2>();
				list.Insert(index, (Location2)location);
				this.Owner2.SetInteriorPoints(list.ToArray());
			}

			/// <summary>
			/// Inserts the list of elements at the specified index.
			/// </summary>
			/// <exception cref="T:System.ArgumentOutOfRangeException">index is not within the bounds of the collection.</exception>
			public void InsertRange(int index, IEnumerable<FacilityLocation> locations)
			{
				int count = (this.Owner2.InteriorPoints != null) ? this.Owner2.InteriorPoints.Length : 0;
				if (index < 0 || index > count)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				List<Location2> list = (this.Owner2.InteriorPoints == null) ? new List<Location2>() : this.Owner2.InteriorPoints.ToList<Location2>();
				list.InsertRange(index, from location in locations
				select (Location2)location);
				this.Owner2.SetInteriorPoints(list.ToArray());
			}

			public int Count
			{
				get
				{
					if (this.Owner2.InteriorPoints == null)
					{
						return 0;
					}
					return this.Owner2.InteriorPoints.Length;
				}
			}

			public FacilityLocation this[int index]
			{
				get
				{
					if (index < 0 || index >= this.Count)
					{
						throw new ArgumentOutOfRangeException("index");
					}
					return (FacilityLocation)this.Owner2.InteriorPoints[index];
				}
			}

			public IEnumerator<FacilityLocation> GetEnumerator()
			{
				return (this.Owner2.InteriorPoints ?? Array.Empty<Location2>()).Select((Location2 point) => (FacilityLocation)point).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<FacilityLocation>)this).GetEnumerator();
			}

			/// <summary>
			/// Appends a point at the default location and returns it.
			/// </summary>
			public FacilityLocation Create()
			{
				int count = (this.Owner2.InteriorPoints != null) ? this.Owner2.InteriorPoints.Length : 0;
				this.Owner2.SetInteriorPoint(count, Location2.bif);
				return this[count];
			}

			/// <summary>
			/// Removes a specifically referenced vertex.
			/// </summary>
			public bool Remove(FacilityLocation location)
			{
				if (this.Owner2.InteriorPoints != null)
				{
					for (int i = 0; i < this.Owner2.InteriorPoints.Length; i++)
					{
						if (this.Owner2.InteriorPoints[i] == (Location2)location)
						{
							this.RemoveAt(i);
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Removes the element at the specified index.
			/// </summary>
			/// <exception cref="T:System.ArgumentOutOfRangeException">index is not within the bounds of the collection.</exception>
			public void RemoveAt(int index)
			{
				// Throws a NullReferenceException rather than an ArgumentOutOfRangeException when
				// the link has no points.
				if (index < 0 || index >= this.Owner2.InteriorPoints.Length)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				List<Location2> list = this.Owner2.InteriorPoints.ToList<Location2>();
				list.RemoveAt(index);
				this.Owner2.SetInteriorPoints(list.ToArray());
			}

			/// <summary>
			/// Removes the elements starting from startIndex through startIndex + count
			/// </summary>
			/// <exception cref="T:System.ArgumentOutOfRangeException">criteria results in accessing a collection with invalid indexes</exception>
			public void RemoveRange(int index, int count)
			{
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				if (count < 0)
				{
					throw new ArgumentOutOfRangeException("count");
				}
				if (index + count > this.Owner2.InteriorPoints.Length)
				{
					throw new ArgumentException("index and count do not denote a valid range within the collection");
				}
				List<Location2> list = this.Owner2.InteriorPoints.ToList<Location2>();
				list.RemoveRange(index, count);
				this.Owner2.SetInteriorPoints(list.ToArray());
			}

			public void Clear()
			{
				this.Owner2.SetInteriorPoints(null);
			}

			private readonly NetworkLink Owner2;
		}

		private class LinkNetworkList : ILinkNetworks, ICollection<INetworkElementObject>, IEnumerable<INetworkElementObject>, IEnumerable
		{
			internal LinkNetworkList(NetworkLink owner)
			{
				this.Owner5 = owner;
			}

			/// <summary>
			/// Adds an item to the network.
			/// </summary>
			/// <exception cref="T:System.NotSupportedException">the collection is read-only.</exception>
			public void Add(INetworkElementObject item)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}
				NetworkElementInstance element = item as NetworkElementInstance;
				if (!(item is NetworkElementInstance))
				{
					throw new ArgumentException("item");
				}
				if (this.Owner5.Parent.IsRuntimeActive())
				{
					throw new NotSupportedException();
				}
				element.OnLinkAdded(this.Owner5);
			}

			/// <summary>
			/// Removes all items from the network.
			/// </summary>
			/// <exception cref="T:System.NotSupportedException">the collection is read-only.</exception>
			public void Clear()
			{
				if (this.Owner5.Parent.IsRuntimeActive())
				{
					throw new NotSupportedException();
				}
				foreach (NetworkElementInstance element in this.Owner5.LinkedElementsWithRunSpace(false))
				{
					element.OnLinkRemoved(this.Owner5);
				}
			}

			/// <summary>
			/// Determines whether the network contains the element.
			/// </summary>
			public bool Contains(INetworkElementObject item)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}
				NetworkElementInstance element = item as NetworkElementInstance;
				if (!(item is NetworkElementInstance))
				{
					throw new ArgumentException("item");
				}
				return this.Owner5.LinkedElementsWithRunSpace(false).Contains(element);
			}

			/// <summary>
			/// Copies the network elements that use the link to an array, starting at a particular array index.
			/// </summary>
			public void CopyTo(INetworkElementObject[] array, int arrayIndex)
			{
				// Unlike Count and Contains, this copies the run space membership when a runtime
				// is active.
				this.Owner5.LinkedElementsWithRunSpace(true).ConvertAll<INetworkElementObject>((NetworkElementInstance element) => element).CopyTo(array, arrayIndex);
			}

			public int Count
			{
				get
				{
					return this.Owner5.LinkedElementsWithRunSpace(false).Count;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					return this.Owner5.Parent.IsRuntimeActive();
				}
			}

			/// <summary>
			/// Removes a specific element from the network.
			/// </summary>
			/// <exception cref="T:System.ArgumentNullException">item is null.</exception>
			/// <exception cref="T:System.NotSupportedException">the collection is read-only.</exception>
			public bool Remove(INetworkElementObject item)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}
				NetworkElementInstance element = item as NetworkElementInstance;
				if (!(item is NetworkElementInstance))
				{
					throw new ArgumentException("item");
				}
				if (this.Owner5.Parent.IsRuntimeActive())
				{
					throw new NotSupportedException();
				}
				if (!this.Owner5.LinkedElementsWithRunSpace(false).Contains(element))
				{
					return false;
				}
				element.OnLinkRemoved(this.Owner5);
				return true;
			}

			/// <summary>
			/// Returns an enumerator that iterates through the network.
			/// </summary>
			public IEnumerator<INetworkElementObject> GetEnumerator()
			{
				return (IEnumerator<INetworkElementObject>)this.Owner5.LinkedElementsWithRunSpace(false).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<INetworkElementObject>)this).GetEnumerator();
			}

			private readonly NetworkLink Owner5;
		}

		public delegate void LinkVisitHandler(TravelingEntity traveler, Location2 location, DoubleVector3 direction, Location2[] trackPoints);

		private delegate Location2 CoordinateSetter(Location2 point, double value);

		private delegate double CoordinateGetter(Location2 point);
	}
}

namespace App.Properties
{
	using System.Collections.Generic;
	using App.Containers;
	using App.Facility;
	using Engine;

	internal partial class ObjectNameProperty
	{
		/// <summary>
		/// The property that made <paramref name="created"/>: among the properties of its owner (the
		/// object it was placed with, or the object of its facility that keeps it among the objects
		/// its reference properties created, as FacilityModel.CreateDefaultReference adds it), the
		/// object name property whose value names it. Null when no owner's property names it.
		/// </summary>
		internal static ObjectNameProperty For(AttachedObjectType created)
		{
			if (created == null)
			{
				return null;
			}
			AttachedObjectType parent = created.GetParentInstance();
			IEnumerable<AttachedObjectType> owners = parent != null
				? new[] { parent }
				: (IEnumerable<AttachedObjectType>)created.Facility?.Elements2 ?? System.Array.Empty<AttachedObjectType>();
			foreach (AttachedObjectType owner in owners)
			{
				if (owner == null || !owner.GqY.Contains(created))
				{
					continue;
				}
				foreach (PropertyInstance property in owner.propertyGroup)
				{
					if (property is ObjectNameProperty name && ReferenceEquals(name.bL(), created))
					{
						return name;
					}
				}
			}
			return null;
		}

		/// <summary>The link's length was set: it is written to the row as the object's size (ObjectReferenceProperty.ApplySize).</summary>
		public void OnLinkLengthChanged(NetworkLink link)
		{
			Owner.ApplySize(link, this);
		}

		/// <summary>
		/// The location a vertex moved from <paramref name="previous"/> to <paramref name="location"/>
		/// takes: per axis the row's vertex column decides (ObjectReferenceProperty.CombineVertex).
		/// </summary>
		public Location2 CombineVertex(int index, Location2 location, Location2 previous)
		{
			return Owner.CombineVertex(index, location, previous);
		}

		/// <summary>The link's vertices changed: they are written to the row's vertex columns (ObjectReferenceProperty.ApplyNodeCoordinates).</summary>
		public void OnLinkVerticesChanged(NetworkLink link)
		{
			Owner.ApplyNodeCoordinates(link, this);
		}

		/// <summary>Whether the link may take these vertices: as many as the row gives (ObjectReferenceProperty.HasVertexCount).</summary>
		public bool CanTakeVertices(Location2[] vertices)
		{
			return Owner.HasVertexCount(this, vertices);
		}

		/// <summary>
		/// The location a node of the object moved from <paramref name="previous"/> to
		/// <paramref name="location"/> takes, as the row's associated node columns decide
		/// (ObjectReferenceProperty.CombineAssociatedNodeLocation for the node's external node).
		/// </summary>
		public Location2 CombineNodeLocation(FacilityNode node, Location2 location, Location2 previous, PropertyGrid.ValueMode mode)
		{
			return Owner.CombineAssociatedNodeLocation(this, node.BoundExternalNode, location, previous, mode);
		}

		/// <summary>
		/// The object the property made was replaced by <paramref name="replacement"/>: the value
		/// names the new object, as it named the one it made (FacilityModel.CreateDefaultReference).
		/// </summary>
		public void OnObjectReplaced(AttachedObjectType replacement)
		{
			HXJ = replacement.InstanceName;
		}

		/// <summary>
		/// An object was moved: when it is the object the value names, its location is written to
		/// the row's offset columns (ObjectReferenceProperty.ApplyLocation).
		/// </summary>
		public void OnElementMoved(AttachedObjectType element)
		{
			if (ReferenceEquals(bL(), element))
			{
				Owner.ApplyLocation(element, this);
			}
		}

		/// <summary>
		/// A node of an object was moved: when the node's object is the one the value names, the
		/// node's location is written to the row's associated node columns
		/// (ObjectReferenceProperty.ApplyNodeLocations).
		/// </summary>
		public void OnNodeMoved(FacilityNode node)
		{
			if (ReferenceEquals(bL(), node.ParentElement))
			{
				Owner.ApplyNodeLocations(node, this);
			}
		}

		/// <summary>
		/// An object was turned: when it is the object the value names, its turn is written to the
		/// row's orientation column (ObjectReferenceProperty.ApplyYaw).
		/// </summary>
		public void OnElementRotated(AttachedObjectType element)
		{
			if (ReferenceEquals(bL(), element))
			{
				Owner.ApplyYaw(element, this);
			}
		}

		/// <summary>
		/// The object whose value this is was scaled with the objects placed with it: the location
		/// and size the named object now has are written to the row (ApplyLocation, ApplySize).
		/// </summary>
		public void Refresh(AttachedObjectType owner)
		{
			AttachedObjectType named = bL();
			if (named != null)
			{
				Owner.ApplyLocation(named, this);
				Owner.ApplySize(named, this);
			}
		}
	}
}

namespace App.Containers
{
	internal static class LinkLoadReferences
	{
		/// <summary>
		/// The network elements that named the link of the given name while it was not read yet
		/// (NetworkElementInstance hands them to the load context); null when none did.
		/// </summary>
		internal static IEnumerable<NetworkElementInstance> GetNetworkElementsNamingLink(this LoadContext context, string linkName)
		{
			return context.GetLinkReferrers(linkName)?.OfType<NetworkElementInstance>();
		}
	}
}
