using System;
using System.Collections.Generic;
using System.Linq;
using AddInRegistry;
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.Drawing;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.ModelHelper;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Displays;
using Presentation;
using PropertyGrid;
using ValueProviders;
using ChangeKind = AgentPopulations.ChangeKind;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace AgentModel
{
	/// <summary>
	/// The graphic wrapper for an object placed in a facility view: it holds the object's looks
	/// (its symbol slots, one of which is current) and the symbols attached to the object, which
	/// move with it.
	/// </summary>
	internal class ChartSettings : IDisplayContainer, IPositionedObject, IGridObject, IBreakpointable, IXmlPersistable, IParentObjectListener, GalteZa.Graphics.IIntelligentObjectSymbolGraphics
	{
		private readonly AttachedObjectType element;
		private readonly ObjectView view;
		private readonly List<IStaticSymbol> looks = new List<IStaticSymbol>();
		private IStaticSymbol currentLook;
		private List<IDisplayContainer> attachedObjects;
		private int containersVersion;
		private bool showFlowShape;
		private bool animateParkingQueue;
		private EvlaRex.NodeLinkMergeType nodeLinkMergeType;

		public ChartSettings(AttachedObjectType element, ObjectView view)
		{
			this.element = element;
			this.view = view;
		}

		/// <summary>The object this graphic shows.</summary>
		public AttachedObjectType GetObject()
		{
			return element;
		}

		/// <summary>The object under the name the link and node code uses.</summary>
		public AttachedObjectType GetElement()
		{
			return element;
		}

		/// <summary>The object under the name the command code uses.</summary>
		public AttachedObjectType ObjectInstance
		{
			get
			{
				return element;
			}
		}

		/// <summary>The object under its short name.</summary>
		public AttachedObjectType Cm()
		{
			return element;
		}

		/// <summary>True when the graphic's object is a node.</summary>
		public bool IsNode() => element is App.Containers.FacilityNode;

		/// <summary>The view the graphic belongs to.</summary>
		public ObjectView Context
		{
			get
			{
				return view;
			}
		}

		/// <summary>The view under its short name.</summary>
		public ObjectView gDN
		{
			get
			{
				return view;
			}
		}

		/// <summary>The object was renamed: the view is told the graphic changed, so its label is drawn again.</summary>
		public void OnTextChanged(string oldName, string newName)
		{
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		/// <summary>The graphic stands at its object's location.</summary>
		public AldaLix.Vector3 Position
		{
			get
			{
				return GeometryConverter.FromEqVector(element.Position);
			}
		}

		/// <summary>Where the graphic is placed: its object's location as the origin.</summary>
		public Placement GetPlacement()
		{
			return new Placement(element.Position);
		}

		/// <summary>A graphic's placement: the point its symbol stands at.</summary>
		internal struct Placement
		{
			public readonly Engine.Location2 Origin;

			public Placement(Engine.Location2 origin)
			{
				Origin = origin;
			}
		}

		/// <summary>Moves the object by <paramref name="delta"/>; the facility moves what is attached to it.</summary>
		public void Offset(AldaLix.Vector3 delta, SymbolAlignment alignment)
		{
			element.SetLocation(GeometryConverter.ToEq(Position + delta), PropertyGrid.ValueMode.Standard);
		}

		public string GetGridObjectClassName()
		{
			return element.GetGridObjectClassName();
		}

		public string GetGridObjectDescription()
		{
			return element.GetGridObjectDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return element.GetGridObjectInstanceName();
		}

		public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
		{
			return element.GetGridPropertyItemList(items, context);
		}

		/// <summary>The graphic is saved as its object's element.</summary>
		public void WriteToXml(System.Xml.XmlWriter writer, ModelWriter context)
		{
			element.WriteElementXml(writer, context);
		}

		/// <summary>The element the view saves the graphic in, inside its object's element.</summary>
		public const string GraphicElementName = "Graphic";

		/// <summary>
		/// Saves the graphic inside its object's element, as the view writes it: the look shown, the
		/// flow shape switch and each look (its SymbolInstance element). The object's element itself
		/// is the caller's (WriteToXml would write it again inside itself).
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer, ModelWriter context)
		{
			writer.WriteStartElement(GraphicElementName);
			writer.WriteAttributeString("CurrentLook", CurrentSymbolIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString("ShowFlowShape", showFlowShape ? "true" : "false");
			writer.WriteAttributeString("AnimateParkingQueue", animateParkingQueue ? "true" : "false");
			foreach (IStaticSymbol look in looks)
				look.WriteToXml(writer, context);
			writer.WriteEndElement();
		}

		/// <summary>The graphic element of an object the view shows no graphic for (hidden when saved).</summary>
		public static void WriteEmpty(System.Xml.XmlWriter writer, ModelWriter context)
		{
			writer.WriteStartElement(GraphicElementName);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the graphic element the view saved (WriteXml); false, with nothing read, when the
		/// reader is on another element. Saved looks replace the graphic's looks; an element without
		/// looks leaves them as they are.
		/// </summary>
		public bool ReadXml(System.Xml.XmlReader reader, ModelReader context)
		{
			int current = -1;
			bool? flowShape = null;
			bool? parkingQueue = null;
			List<IStaticSymbol> readLooks = new List<IStaticSymbol>();
			bool read = Parsing.XmlHelper.A(reader, GraphicElementName, attributes =>
			{
				int index;
				if (int.TryParse(attributes.GetAttribute("CurrentLook"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out index))
					current = index;
				bool show;
				if (bool.TryParse(attributes.GetAttribute("ShowFlowShape"), out show))
					flowShape = show;
				bool animate;
				if (bool.TryParse(attributes.GetAttribute("AnimateParkingQueue"), out animate))
					parkingQueue = animate;
			}, child =>
			{
				if (child.Name != IStaticSymbol.ElementName)
					return false;
				IStaticSymbol look = new IStaticSymbol(AldaLix.Vector3.ZERO, null, view, ((ChangeKind)view).C());
				look.ReadFromXml(child, context);
				readLooks.Add(look);
				return true;
			});
			if (!read)
				return false;
			if (flowShape.HasValue)
				showFlowShape = flowShape.Value;
			if (parkingQueue.HasValue)
				animateParkingQueue = parkingQueue.Value;
			if (readLooks.Count > 0)
			{
				looks.Clear();
				looks.AddRange(readLooks);
				currentLook = current >= 0 && current < looks.Count ? looks[current] : null;
			}
			return true;
		}

		#region Removal and refresh

		// The graphic keeps its looks and attached symbols while it is out of the view, and its
		// displays draw the looks again on each update, so removing, restoring or refreshing it
		// leaves it as it is: the view's change notice that follows these calls redraws it, and the
		// view itself takes out and puts back the attached symbols.

		public void Detach()
		{
		}

		public void Restore()
		{
		}

		public void RefreshSymbol()
		{
		}

		#endregion Removal and refresh

		/// <summary>
		/// Reads nothing: ObjectView read the object's element when it made the graphic for the object.
		/// </summary>
		public void ReadFromXml(System.Xml.XmlReader reader, ModelReader context)
		{
		}

		#region IDisplayContainer

		/// <summary>The graphic is taken out through the view that holds it.</summary>
		public void Delete(ChangeKind changeOwner)
		{
			((ChangeKind)view).B(this, ChangeKind.RemoveKind.EFX);
		}

		/// <summary>
		/// There are no handles; the graphic follows its object's location and size.
		/// </summary>
		public List<ILinkNode> Handles
		{
			get
			{
				return null;
			}
		}

		public IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind displayOwner, DisplayRole role, AldaLix.Vector3 offset)
		{
			return new SymbolGraphics(this, scene, displayOwner, role, offset);
		}

		/// <summary>
		/// The box the object's size takes round its location: width along x, height up from the
		/// floor along y, length along z, as a symbol is scaled to an object's size.
		/// </summary>
		public AldaLix.AxisAlignedBox BoundingBox
		{
			get
			{
				GalteZa.FacilitySize size = element.Size;
				AldaLix.Vector3 half = new AldaLix.Vector3(size.Width / 2, 0, size.Length / 2);
				AldaLix.AxisAlignedBox box = new AldaLix.AxisAlignedBox();
				box.SetExtents(Position - half, Position + half + new AldaLix.Vector3(0, size.Height, 0));
				return box;
			}
		}

		#endregion IDisplayContainer

		#region Looks

		/// <summary>The object's looks (its symbol slots).</summary>
		public List<IStaticSymbol> Looks()
		{
			return looks;
		}

		/// <summary>The looks under their short name.</summary>
		public List<IStaticSymbol> Cs()
		{
			return looks;
		}

		public int LookCount()
		{
			return looks.Count;
		}

		/// <summary>The look count under its short name.</summary>
		public int Ct()
		{
			return LookCount();
		}

		/// <summary>The look shown now; null when no look is selected.</summary>
		public IStaticSymbol CurrentLook
		{
			get
			{
				return currentLook;
			}
		}

		/// <summary>
		/// The index of the current look among the looks; -1 when no look is selected.
		/// </summary>
		public int CurrentSymbolIndex
		{
			get
			{
				return looks.IndexOf(currentLook);
			}
		}

		/// <summary>
		/// Makes the look at <paramref name="index"/> current; an index outside the looks (as -1,
		/// the index of no current look) leaves no look selected. The view is told the graphic changed.
		/// </summary>
		public void SelectLook(int index)
		{
			currentLook = index >= 0 && index < looks.Count ? looks[index] : null;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		/// <summary>The look shown now under its short name.</summary>
		public IStaticSymbol gDq
		{
			get
			{
				return CurrentLook;
			}
		}

		/// <summary>The surface materials of the look shown now; null when no look is selected.</summary>
		public IEnumerable<SurfaceAddress> gDP
		{
			get
			{
				return currentLook?.GetSurfaces();
			}
		}

		/// <summary>True when the look shown now holds moving graphics.</summary>
		public bool IsAnimated()
		{
			return currentLook != null && currentLook.IsAnimated;
		}

		/// <summary>The animation a running object of this graphic's object is asked to play; the graphic holds no animation setting, so none (the default the symbol display uses).</summary>
		public AnimationTarget A(ObjectRunSpace runSpace, ObjectRunSpace parentRunSpace) => AnimationTarget.None;

		/// <summary>Adds a look that shows no symbol yet.</summary>
		public void AddLook()
		{
			looks.Add(new IStaticSymbol(AldaLix.Vector3.ZERO, null, view, ((ChangeKind)view).C()));
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		/// <summary>Removes the last look; when it was the look shown, no look is selected.</summary>
		public void RemoveLook()
		{
			if (looks.Count == 0)
				return;
			IStaticSymbol removed = looks[looks.Count - 1];
			looks.RemoveAt(looks.Count - 1);
			if (currentLook == removed)
				currentLook = null;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		/// <summary>
		/// Makes the look shown now show <paramref name="symbol"/>, with the materials of the symbol's
		/// look named <paramref name="lookName"/> (when given and found) and then the given surface
		/// materials (when given). Nothing changes when no look is selected.
		/// </summary>
		public void SetLookSymbol(SymbolDefinition symbol, string lookName, List<SurfaceAddress> surfaces)
		{
			if (currentLook == null)
				return;
			currentLook.B(symbol);
			SymbolLook look = lookName != null ? symbol?.FindLook(lookName) : null;
			if (look != null)
				currentLook.A(look, true);
			if (surfaces != null)
				currentLook.A(surfaces);
		}

		/// <summary>
		/// Makes the look shown now show <paramref name="symbol"/> (SetLookSymbol) and returns what it
		/// showed before: its symbol, its surface materials and, for a link, the link's vertices, which
		/// the add-symbol undo puts back.
		/// </summary>
		public SymbolRecord ReplaceLookSymbol(SymbolDefinition symbol, string lookName, List<SurfaceAddress> surfaces)
		{
			global::App.Containers.NetworkLink link = element as global::App.Containers.NetworkLink;
			List<AldaLix.Vector3> vertices = link?.InteriorPoints != null ? new List<AldaLix.Vector3>(Array.ConvertAll(link.InteriorPoints, point => point.ToVector3())) : null;
			SymbolRecord replaced = new SymbolRecord(CurrentLookSymbol, null, vertices, currentLook != null ? new List<SurfaceAddress>(currentLook.GetSurfaces()) : null);
			SetLookSymbol(symbol, lookName, surfaces);
			return replaced;
		}

		/// <summary>Puts a link's vertices back as a symbol record saved them; nothing for an object that is no link or a record without vertices.</summary>
		public void RestoreVertices(List<AldaLix.Vector3> vertices)
		{
			global::App.Containers.NetworkLink link = element as global::App.Containers.NetworkLink;
			if (link != null && vertices != null)
				link.SetInteriorPoints(vertices.ConvertAll(GeometryConverter.ToEq).ToArray());
		}

		/// <summary>
		/// Turns the looks by <paramref name="angle"/> degrees about the vertical axis, the way the
		/// facility turns the object.
		/// </summary>
		public void Rotate(double angle)
		{
			AldaLix.Quaternion rotation = new AldaLix.Quaternion(angle * Math.PI / 180.0, AldaLix.Vector3.NEGATIVE_UNIT_Y);
			foreach (IStaticSymbol look in looks)
				look.Rotate(rotation);
		}

		/// <summary>Selecting a look under its short name.</summary>
		public void D(int index)
		{
			SelectLook(index);
		}

		/// <summary>The symbol of the look shown now; null when no look is selected or the look shows no symbol of its own.</summary>
		public SymbolDefinition CurrentLookSymbol
		{
			get
			{
				return currentLook?.Symbol;
			}
		}

		/// <summary>True when the look shown now shows a symbol of its own (<see cref="CurrentLookSymbol"/>), whose center then places the graphic.</summary>
		public bool HasOwnSymbol() => CurrentLookSymbol != null;

		/// <summary>True when the look shown now already shows the object's external symbol (its definition's external view symbol), so there is nothing to reset it to.</summary>
		public bool ShowsExternalSymbol() => CurrentLookSymbol != null && CurrentLookSymbol == (element?.Definition?.GetSecondaryContext() as ExternalInfo)?.GetReferenceSymbol();

		/// <summary>
		/// The animations of the animated geometry in the symbol of the look shown now, as each
		/// one's index and name; null when that symbol holds no animated geometry.
		/// </summary>
		public IEnumerable<Tuple<int, string>> hAK
		{
			get
			{
				RectangleGraphic geometry = CurrentLookSymbol?.GetDisplayObjects().OfType<RectangleGraphic>().FirstOrDefault(graphic => graphic.IsAnimated);
				AnimationClip[] animations = geometry?.GetDefinition().HtT.Animations();
				return animations?.Select((animation, index) => Tuple.Create(index, animation.Name)).ToList();
			}
		}

		/// <summary>A new graphic starts with one look, shown, that shows no symbol of its own.</summary>
		public void Initialize()
		{
			if (looks.Count == 0)
				looks.Add(new IStaticSymbol(AldaLix.Vector3.ZERO, null, view, ((ChangeKind)view).C()));
			if (currentLook == null)
				currentLook = looks[0];
		}

		/// <summary>The look shown now goes back to showing no symbol of its own (the view then draws the object's default).</summary>
		public void ResetSymbol()
		{
			currentLook?.B(null);
		}

		/// <summary>
		/// The look a running object of this graphic's object is drawn with: the look at
		/// <paramref name="lookIndex"/>, or the look shown now for -1 (or an index outside the
		/// looks); no match when there is no such look. The run spaces name the object and the one
		/// holding it.
		/// </summary>
		public SymbolLookupResult FindSymbol(ObjectRunSpace runSpace, ObjectRunSpace parentRunSpace, int lookIndex)
		{
			IStaticSymbol look = lookIndex >= 0 && lookIndex < looks.Count ? looks[lookIndex] : currentLook;
			return look != null ? new SymbolLookupResult(look, null) : SymbolLookupResult.Empty;
		}

		/// <summary>The look a running object is drawn with in the given view: the look shown now.</summary>
		public SymbolLookupResult FindSymbol(ObjectRunSpace runSpace, ObjectRunSpace parentRunSpace, ObjectView view)
		{
			return FindSymbol(runSpace, parentRunSpace, -1);
		}

		/// <summary>The look a running object is drawn with, under the name the gauges use.</summary>
		public SymbolLookupResult GetSymbolFor(ObjectRunSpace runSpace, ObjectRunSpace parentRunSpace, ObjectView view)
		{
			return FindSymbol(runSpace, parentRunSpace, view);
		}

		#endregion Looks

		#region Flow shape

		public bool GetShowFlowShape()
		{
			return showFlowShape;
		}

		/// <summary>Sets whether the flow shape is shown (the value GetShowFlowShape reads).</summary>
		public void SetShowFlowShape(bool value)
		{
			showFlowShape = value;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		#endregion Flow shape

		#region Parking queue

		/// <summary>Whether the node's parking queue is animated (the Animate Node Parking Queue command reads it).</summary>
		public bool GetAnimateParkingQueue() => animateParkingQueue;

		/// <summary>Sets whether the node's parking queue is animated (the value GetAnimateParkingQueue reads).</summary>
		public void SetAnimateParkingQueue(bool value)
		{
			animateParkingQueue = value;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		#endregion Parking queue

		#region Node link merge

		/// <summary>Sets whether the node is merged with the links using it (the merge and clear node link commands set it).</summary>
		public void SetNodeLinkMergeType(EvlaRex.NodeLinkMergeType value)
		{
			nodeLinkMergeType = value;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		/// <summary>How the node is merged with the links using it (the value the merge commands set and check).</summary>
		public EvlaRex.NodeLinkMergeType GetNodeLinkMergeType()
		{
			return nodeLinkMergeType;
		}

		#endregion Node link merge

		#region Attached state names

		/// <summary>
		/// The names of the queue states of the object's model (nested ones with their owners'
		/// names first), the queues the attached-queue menu offers to draw with the object; null
		/// when the object has no model.
		/// </summary>
		public string[] QueueStateNames => GetModelStateNames(Dorvetec.DorvetecEnums.StateReferenceType.QueueState);

		/// <summary>
		/// The names of the list states of the object's model, the states the attached status pie
		/// and bar menus offer; null when the object has no model.
		/// </summary>
		public string[] ListStateNames => GetModelStateNames(Dorvetec.DorvetecEnums.StateReferenceType.ListState);

		private string[] GetModelStateNames(Dorvetec.DorvetecEnums.StateReferenceType kind)
		{
			return new App.Model.ValueNameCollector(null, false, true, kind, null).GetValuesUnder(element.definition as FacilityModel);
		}

		#endregion Attached state names

		#region Graphic size

		/// <summary>
		/// True when the look shown now shows a symbol of its own whose size differs from the
		/// object's size, so the object can be resized to its graphic (the facility view's resize
		/// command moves it to <see cref="GetSymbolSize"/>).
		/// </summary>
		public bool CanResizeToSymbol()
		{
			SymbolDefinition symbol = CurrentLookSymbol;
			if (symbol == null)
				return false;
			GalteZa.FacilitySize size = element.Size;
			return symbol.GetWidth() != size.Width || symbol.GetHeight() != size.Height || symbol.GetDepth() != size.Length;
		}

		/// <summary>
		/// The size of the symbol of the look shown now, as width, height and length in x, y and z
		/// (the order the resize command reads it in); zero when the look shows no symbol of its own.
		/// </summary>
		public AldaLix.Vector3 GetSymbolSize()
		{
			SymbolDefinition symbol = CurrentLookSymbol;
			if (symbol == null)
				return AldaLix.Vector3.ZERO;
			return new AldaLix.Vector3(symbol.GetWidth(), symbol.GetHeight(), symbol.GetDepth());
		}

		#endregion Graphic size

		#region Attached symbols

		/// <summary>The symbols attached to the object; null until the first one is attached.</summary>
		public List<IDisplayContainer> AttachedObjects
		{
			get
			{
				return attachedObjects;
			}
		}

		/// <summary>The attached symbols under the name the displays use for their child containers.</summary>
		public List<IDisplayContainer> AttachedContainers
		{
			get
			{
				return attachedObjects;
			}
		}

		/// <summary>
		/// True when symbols are attached to the object (the attached queues and status graphics a
		/// moving display carries as its children), so a running object of it is drawn as moving
		/// and its display keeps its label.
		/// </summary>
		public bool HasDynamicAgents()
		{
			return attachedObjects != null && attachedObjects.Count > 0;
		}

		/// <summary>
		/// A number that changes each time a symbol is attached or detached, so displays compare
		/// their children with the attached symbols only after a change.
		/// </summary>
		public int GetContainersVersion()
		{
			return containersVersion;
		}

		public void AddAttached(IDisplayContainer item)
		{
			if (attachedObjects == null)
				attachedObjects = new List<IDisplayContainer>();
			attachedObjects.Add(item);
			containersVersion++;
		}

		public void RemoveAttached(IDisplayContainer item)
		{
			if (attachedObjects != null && attachedObjects.Remove(item))
				containersVersion++;
		}

		/// <summary>
		/// Runs <paramref name="action"/> on each attached symbol. It runs over a copy, so the action
		/// may attach or detach symbols.
		/// </summary>
		public void ForEachAttached(Action<IDisplayContainer> action)
		{
			if (attachedObjects == null)
				return;
			foreach (IDisplayContainer attached in attachedObjects.ToArray())
				action(attached);
		}

		#endregion Attached symbols

		#region Display settings

		private string appearance;
		private string text;
		private string label;
		private string lookNamesSource;
		private bool overlay;
		private EvlaRex.EntityDrawType drawType = EvlaRex.EntityDrawType.Single;
		private readonly FlowMaterialSetting flowMaterial = new FlowMaterialSetting();

		/// <summary>The graphic's appearance setting (the view copies it from graphic to graphic).</summary>
		public string Appearance
		{
			get
			{
				return appearance;
			}
			set
			{
				appearance = value;
			}
		}

		/// <summary>The graphic's text setting (the view copies it from graphic to graphic).</summary>
		public string GetText()
		{
			return text;
		}

		public void SetText(string value)
		{
			text = value;
		}

		/// <summary>The graphic's label setting (the view copies it from graphic to graphic).</summary>
		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		/// <summary>
		/// True when a look is shown, so the look commands (switch, list) have a look to act on.
		/// </summary>
		public bool HasCurrentLook()
		{
			return currentLook != null;
		}

		/// <summary>
		/// The "Object.DataRow" name whose values name the looks in the switch-look menu; null
		/// when the looks go by their index only.
		/// </summary>
		public string GetLookNamesSource()
		{
			return lookNamesSource;
		}

		/// <summary>The graphic is drawn as a static symbol when the look shown now holds no moving graphics.</summary>
		public bool IsStatic()
		{
			return !IsAnimated();
		}

		/// <summary>Whether the graphic's moving display is drawn as an overlay.</summary>
		public bool IsOverlay()
		{
			return overlay;
		}

		/// <summary>
		/// The label the moving display shows for a running object: the graphic's label setting
		/// (the display shows none when it is empty).
		/// </summary>
		public string GetDynamicLabel(ObjectRunSpace runSpace, ObjectRunSpace parentRunSpace)
		{
			return label;
		}

		/// <summary>How the graphic's moving display draws the object: as one symbol or segmented along its vertices.</summary>
		public EvlaRex.EntityDrawType GetDrawType()
		{
			return drawType;
		}

		/// <summary>The material and intensity of the flow shape ellipse (set through the ellipse's material sink).</summary>
		public FlowMaterialSetting FlowMaterial
		{
			get
			{
				return flowMaterial;
			}
		}

		/// <summary>The material the flow shape is drawn with and whether it is drawn intensified.</summary>
		internal class FlowMaterialSetting
		{
			private bool intensity;

			/// <summary>The material; null draws the ellipse with the default material.</summary>
			public MaterialBase Material { get; set; }

			/// <summary>Whether the material is drawn intensified.</summary>
			public bool IsIntensified()
			{
				return intensity;
			}

			/// <summary>Sets whether the material is drawn intensified (the value IsIntensified reads).</summary>
			public void SetIntensified(bool value)
			{
				intensity = value;
			}
		}

		#endregion Display settings

		#region IBreakpointable

		// The graphic's breakpoint is its object's, when the object can hold one.

		string IBreakpointable.GetBreakpointId()
		{
			return (element as IBreakpointable)?.GetBreakpointId();
		}

		ExperimentRunner IBreakpointable.GetBreakpointState()
		{
			return (element as IBreakpointable)?.GetBreakpointState();
		}

		public Breakpoint Breakpoint
		{
			get
			{
				return (element as IBreakpointable)?.Breakpoint;
			}
		}

		public void SetBreakpoint()
		{
			(element as IBreakpointable)?.SetBreakpoint();
		}

		public BindingPair ClearBreakpoint()
		{
			return (element as IBreakpointable)?.ClearBreakpoint();
		}

		public void RestoreBreakpoint(BindingPair previousBreakpoint)
		{
			(element as IBreakpointable)?.RestoreBreakpoint(previousBreakpoint);
		}

		public void OnBreakpointChanged()
		{
			(element as IBreakpointable)?.OnBreakpointChanged();
		}

		#endregion IBreakpointable

		#region Parent object changes

		/// <summary>
		/// The graphic holds no expressions of its own, so these calls leave it as it is: its
		/// object's values are told by the model, and its attached symbols, which the view holds
		/// too, by the view.
		/// </summary>
		public void Refresh(ReferenceKind kind)
		{
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectMemberElementChange(Element memberElement, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectListChange(ListDefinition list, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectTableChange(Table2 table, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectRateTableChange(RateTable rateTable, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode node, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, PropertyGrid.ChangeKind change)
		{
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, PropertyGrid.ChangeKind change)
		{
		}

		public void CollectReferencedObjects(IReferenceCollector collector)
		{
		}

		#endregion Parent object changes

	}
}
