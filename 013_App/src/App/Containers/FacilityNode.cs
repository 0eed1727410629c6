/*
 * Models a network node that can stand alone or be attached to an owning object through a bound
 * external node, and keeps lists of its inbound and outbound links plus a set of typed property
 * slots. When both an owner and an external node are set, the instance name becomes "<external
 * node name>@<owner name>", location changes go through the owner's creating property, and default
 * property values come from the owner's definition. For each object run space it keeps one
 * TransferNode in that run space's NodeRunSpaces array at this node's RunSpaceIndex, which
 * AddNewRunSpace and RemoveExistingRunSpace maintain. A rotation flag, true by default, is written
 * to XML only when false and is forced false for files older than version 229. The property
 * getters return null until BindPropertyInstanceReferences has filled their fields.
 */
using System;
using System.Collections.Generic;

namespace App.Containers;

internal class FacilityNode : global::AgentModel.BreakpointElement, GalteZa.INodeObject, GalteZa.IElementObject, GalteZa.IIntelligentObject, GalteZa.IPropertyObject
{
    /// <summary>
    /// Starts true, so the XML writer below only needs to store the false case; changed through
    /// SetRotationChanges so the parent is told.
    /// </summary>
    private bool rotationChangesLocation = true;

    /// <summary>
    /// Links leaving this node; the OutboundLinks wrapper reads this same list, so changes here
    /// show up there.
    /// </summary>
    public readonly List<NetworkLink> OutboundLinkList = new List<NetworkLink>();
    /// <summary>
    /// Links arriving at this node; read the same way by InboundLinks.
    /// </summary>
    public readonly List<NetworkLink> InboundLinkList = new List<NetworkLink>();

    /// <summary>
    /// Returns the rotation flag, not a property slot, despite sitting among the slot getters.
    /// </summary>
    public bool GetInputConstraintSource() => this.rotationChangesLocation;
    public void SetRotationChanges(bool value)
    {
        this.rotationChangesLocation = value;
        // Skipped when the node has no parent; otherwise the parent model is updated with this
        // change kind after the new value is stored.
        this.Parent?.Update(global::App.Facility.FacilityModel.ChangeKind.glt);
    }

    public global::App.Storage.ExpressionProperty GetInputDistanceSource() => this.inputDistanceSource;
    public global::App.Storage.EnumPropertyItem GetOutputConstraintSource() => this.outputConstraintSource;
    public global::App.Storage.ExpressionProperty GetOutputDistanceSource() => this.outputDistanceSource;
    public global::App.Storage.ExpressionProperty GetForwardDistanceSource() => this.forwardDistanceSource;
    public global::App.Storage.EnumPropertyItem GetReverseDistanceSource() => this.reverseDistanceSource;
    public global::App.Storage.EnumPropertyItem GetFacilityObject() => this.facilityObject;
    public global::App.Storage.EnumPropertyItem GetInboundTime() => this.inboundTime;
    public global::App.Storage.EnumPropertyItem GetOutboundTime() => this.outboundTime;
    public global::App.Storage.EnumPropertyItem GetOutboundRule() => this.outboundRule;
    public global::App.Facility.LinkNameProperty GetLocationTable() => this.locationTable;
    public global::App.Storage.ExpressionProperty GetServiceLevel() => this.serviceLevel;
    public global::App.Storage.ExpressionProperty GetServiceTime() => this.serviceTime;

    public global::App.Elements.ExternalNode BoundExternalNode;
    public global::App.Facility.AttachedObjectType AttachedObject;
    // Callers reach the bound external node and the object the node is attached to under these
    // names as well.
    public global::App.Elements.ExternalNode ExternalNode => this.BoundExternalNode;
    public global::App.Elements.ExternalNode HIw { get => this.BoundExternalNode; set => this.BoundExternalNode = value; }
    public global::App.Facility.AttachedObjectType AttachedTo => this.AttachedObject;
    // The object the node belongs to, whose parent owns the node through it; null for a node
    // placed on its own.
    public new global::App.Facility.AttachedObjectType Container => this.AttachedObject;
    public global::App.Facility.AttachedObjectType ParentObject => this.AttachedObject;
    public global::App.Facility.AttachedObjectType ParentElement => this.AttachedObject;
    public global::App.Facility.AttachedObjectType HIX { get => this.AttachedObject; set => this.AttachedObject = value; }
    /// <summary>Where the node stands.</summary>
    public global::Engine.Location2 Point => this.Position;
    private global::App.Storage.ExpressionProperty inputDistanceSource;
    private global::App.Storage.EnumPropertyItem outputConstraintSource;
    private global::App.Storage.ExpressionProperty outputDistanceSource;
    private global::App.Storage.ExpressionProperty forwardDistanceSource;
    private global::App.Storage.EnumPropertyItem reverseDistanceSource;
    private global::App.Storage.EnumPropertyItem facilityObject;
    private global::App.Storage.EnumPropertyItem inboundTime;
    private global::App.Storage.EnumPropertyItem outboundTime;
    private global::App.Storage.EnumPropertyItem outboundRule;
    private global::App.Facility.LinkNameProperty locationTable;
    private global::App.Storage.ExpressionProperty serviceLevel;
    private global::App.Storage.ExpressionProperty serviceTime;


    /// <summary>
    /// Adds no state of its own; property slots are only filled later by
    /// BindPropertyInstanceReferences.
    /// </summary>
    public FacilityNode(NodeObject nodeClass, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(nodeClass, name, scope) { }

    protected override int BindPropertyInstanceReferences(int
        index)
    {
        // The base class takes its slots first and returns the first free index, so this node's
        // twelve slots follow on from there.
        index = base.BindPropertyInstanceReferences(index);
        // The twelve casts must follow the property group's layout slot for slot; if the order or
        // a type differs, the cast throws InvalidCastException.
        this.inputDistanceSource = (global::App.Storage.ExpressionProperty)this.propertyGroup[index++];
        this.outputConstraintSource = (global::App.Storage.EnumPropertyItem)this.propertyGroup[index++];
        this.outputDistanceSource = (global::App.Storage.ExpressionProperty)this.propertyGroup[index++];
        this.forwardDistanceSource = (global::App.Storage.ExpressionProperty)this.propertyGroup[index++];
        this.reverseDistanceSource = (global::App.Storage.EnumPropertyItem)this.propertyGroup[index++];
        this.facilityObject = (global::App.Storage.EnumPropertyItem)this.propertyGroup[index++];
        this.inboundTime = (global::App.Storage.EnumPropertyItem)this.propertyGroup[index++];
        this.outboundTime = (global::App.Storage.EnumPropertyItem)this.propertyGroup[index++];
        this.outboundRule = (global::App.Storage.EnumPropertyItem)this.propertyGroup[index++];
        this.locationTable = (global::App.Facility.LinkNameProperty)this.propertyGroup[index++];
        this.serviceLevel = (global::App.Storage.ExpressionProperty)this.propertyGroup[index++];
        this.serviceTime = (global::App.Storage.ExpressionProperty)this.propertyGroup[index++];
        // Returns the next free index so a further subclass can keep binding from it.
        return index;
    }

    /// <summary>
    /// The object reference property that made the node (an owner's auto-created default
    /// reference naming it in the owner's row; see NetworkLink.GetCreatingProperty); null for a node no such
    /// property made.
    /// </summary>
    public global::App.Properties.ObjectNameProperty GetCreatingProperty() => global::App.Properties.ObjectNameProperty.For(this);

    protected override global::Engine.Location2 TransformSetFacilityLocation(global::Engine.Location2 location, global::PropertyGrid.ValueMode mode)
    {
        // Only when the node has an owner, the owner was made by an object name property, and an
        // external node is bound does that property compute the placed location; any other node
        // uses the base rule.
        if (this.AttachedObject != null && global::App.Properties.ObjectNameProperty.For(this.AttachedObject) != null && this.BoundExternalNode != null)
            return global::App.Properties.ObjectNameProperty.For(this.AttachedObject).CombineNodeLocation(this, location, base.GRb, mode);
        return base.TransformSetFacilityLocation(location, mode);
    }

    protected override void OnInitializeFacilityLocation(double x, double y, double z, global::App.Memory.DoubleVector3
        orientation)
    {
        // Link run spaces are refreshed only for an orientation that is not bGm and for which a()
        // is false; then all outbound links are refreshed, then all inbound, before the base
        // applies the new location.
        if (orientation != global::App.Memory.DoubleVector3.bGm && !orientation.a())
        {
            foreach (NetworkLink link in this.OutboundLinkList)
                link.RefreshRunSpaces();
            foreach (NetworkLink link in this.InboundLinkList)
                link.RefreshRunSpaces();
        }
        base.OnInitializeFacilityLocation(x, y, z, orientation);
    }

    private string FormatInstanceName(string ownerName)
    {
        // Returns null for a node with no bound external node, so callers check the binding first.
        if(this.BoundExternalNode != null)
            return this.BoundExternalNode.InstanceName + "@" + ownerName;
        return null;
    }

    /// <summary>This returns the node instance's name</summary>
    public override string InstanceName {
        get {
            // With owner and external node "Input" under owner "Server1", this yields
            // "Input@Server1"; a node missing either falls back to its stored name.
            if(this.AttachedObject != null && this.BoundExternalNode != null)
                return FormatInstanceName(this.AttachedObject.InstanceName);
            return base.InstanceName;
        }
        set => base.InstanceName = value;
    }

    /// <summary>Determines if the 
    /// &lt;b>nodeName&lt;/b> is 
    /// actually an instance name</summary>
    /// <param name="nodeName">Name of a node or instance</param>
    /// <returns>True if nodeName is an instance name</returns>
    public static bool HasInstanceSeparator(string nodeName) => nodeName != null && nodeName.Contains("@");

    /// <summary>
    /// Null input gives null; "Input@Server1" splits into { "Input", "Server1" }.
    /// </summary>
    public static string[] SplitInstanceName(string instanceName) => instanceName?.Split('@');

    /// <summary>
    /// Builds the same "node@owner" form that InstanceName returns for attached nodes.
    /// </summary>
    public static string JoinInstanceName(string nodeName, string ownerName) => nodeName + "@" + ownerName;


    /// <summary>
    /// An attached node takes its name from its owner and external node, so only a node placed on
    /// its own can be renamed.
    /// </summary>
    public override bool CanChangeName => (this.AttachedObject == null);

    public void NotifyNameChanged(string ownerName)
    {
        // The change notice goes out for every node, even one that is not attached.
        RaisePropertyChanged(global::App.Elements.Element.InstanceNamePropertyName);
        if (Parent != null && AttachedObject != null && BoundExternalNode != null)
            Parent.RenameGroupItem(this, FormatInstanceName(ownerName));
    }

    protected override bool ShowSizeProperty => false;
    protected override bool ShowSizeListIndex => false;

    /// <summary>
    /// Reads the slot at RunSpaceIndex, the same index AddNewRunSpace inserts at, so the two must
    /// stay in step.
    /// </summary>
    protected override global::App.Elements.ElementRunSpace GetRunSpaceOutOfParent(global::App.Facility.ObjectRunSpace runSpace) => runSpace.NodeRunSpaces[this.RunSpaceIndex];

    public override void RemoveExistingRunSpace(global::App.Facility.ObjectRunSpace runSpace)
    {
        // The TransferNode is cleared and its children released before it is dropped from the
        // array.
        TransferNode transferNode = GetRunSpace(runSpace) as TransferNode;
        transferNode.Clear(global::App.Diagnostics.ResultKind.Member1);
        transferNode.ReleaseChildrenOnRun();
        // One fewer than the current length; zero means this was the only entry and the array
        // becomes null.
        int remaining = (runSpace.NodeRunSpaces.Length - 1);
        if (remaining > 0)
        {
            List<global::App.Elements.ElementRunSpace> kept = new List<global::App.Elements.ElementRunSpace>(remaining);
            // The loop runs through index remaining, so it visits every current entry: with three
            // entries, remaining is 2, indices 0 to 2 are read, and the two entries that are not
            // transferNode are copied into a new array of two.
            for (int index = 0; index <= remaining; ++index)
            {
                global::App.Elements.ElementRunSpace candidate = runSpace.NodeRunSpaces[index];
                if ((object)candidate != transferNode)
                    kept.Add(candidate);
            }
            runSpace.NodeRunSpaces = new TransferNode[remaining];
            kept.CopyTo(runSpace.NodeRunSpaces);
        }
        else
            runSpace.NodeRunSpaces = null;
    }

    public override void AddNewRunSpace(global::App.Facility.ObjectRunSpace runSpace)
    {
        // The run space is created with the run context before it is placed in the array.
        TransferNode transferNode = (TransferNode)this.CreateElementRunSpace(runSpace, runSpace.GetRunSpaceContext());
        if (runSpace.NodeRunSpaces != null)
            runSpace.NodeRunSpaces = InsertItem(runSpace.NodeRunSpaces, transferNode, this.RunSpaceIndex);
        else
        {
            runSpace.NodeRunSpaces = new[] { transferNode };
        }
        // Initialize runs only after the TransferNode is in the array, so anything it reaches
        // through the run space already finds it.
        transferNode.Initialize(true, true);
    }

    /// <summary>
    /// Casts the fifth state entry; the cast throws if States[4] holds another type.
    /// </summary>
    public global::App.Facility.QueueInstance<global::App.Model.NodeRidePickupVisit> GetRunSpaceTable() => (global::App.Facility.QueueInstance<global::App.Model.NodeRidePickupVisit>)this.States[4];

    public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace runSpace, global::AddInRegistry.SimulationRun run) => new TransferNode(runSpace, run, this);

    /// <summary>
    /// Yields lazily, all inbound links first and then all outbound, reading the lists as they
    /// stand during enumeration.
    /// </summary>
    public IEnumerable<NetworkLink> EnumerateLinks()
    {
        if(this.InboundLinkList != null)
            foreach (NetworkLink link in this.InboundLinkList)
                yield return link;
        if(this.OutboundLinkList != null)
            foreach (NetworkLink link in this.OutboundLinkList)
                yield return link;
    }

    /// <summary>
    /// A link that appears in both lists is counted twice.
    /// </summary>
    public int CountLinks() => (this.InboundLinkList.Count + this.OutboundLinkList.Count);

    public override string GetDefaultValueOverrideFor(global::App.Model.PropertyInstance property)
    {
        if(this.BoundExternalNode != null && this.AttachedObject != null)
        {
            // The owner's definition is cast to FacilityModel, which throws if it is another type;
            // the lookup is for the bound external node.
            global::ValueProviders.PendingOperation overrides = ((global::App.Facility.FacilityModel)this.AttachedObject.definition).GetInitialValues(this.BoundExternalNode, false);
            if (overrides != null)
            {
                // An override is used only if the owner supplies text for this property's name;
                // otherwise the base default applies.
                string value = overrides.GetValueText(property.Name);
                if (value != null)
                    return value;
            }
        }
        return base.GetDefaultValueOverrideFor(property);
    }

    /// <summary>
    /// Pasted attached nodes keep the name built from owner and external node; only nodes placed on
    /// their own get a pasted instance name.
    /// </summary>
    protected override bool SetInstanceNameOnPaste => (this.AttachedObject == null);

    public GalteZa.ILinkObjects OutboundLinks {
        get
        {
            // Created on first use and then reused; it wraps the live list rather than a copy.
            if(this.outboundLinks == null)
                this.outboundLinks = new LinkCollection(this.OutboundLinkList);
            return this.outboundLinks;
        }
    }

    private LinkCollection outboundLinks;

    public GalteZa.ILinkObjects InboundLinks {
        get
        {
            if (this.inboundLinks == null)
                this.inboundLinks = new LinkCollection(this.InboundLinkList);
            return this.inboundLinks;
        }
    }

    private LinkCollection inboundLinks;

    /// <summary>
    /// Read-only view of a link list exposed through the ILinkObjects interface.
    /// </summary>
    private class LinkCollection : GalteZa.ILinkObjects
    {
        private List<NetworkLink> links;
        internal LinkCollection(List<NetworkLink> links) => this.links = links;
        public GalteZa.ILinkObject this[string name]
        {
            get
            {
                // Null and empty names are rejected with exceptions instead of matching nothing.
                if (name == null)
                    throw new ArgumentNullException("name");
                if (name.Length == 0)
                    throw new ArgumentException(global::Parsing.NameValidator.EmptyNameMessage, "name");
                // Returns the first link whose name matches under NameComparer.a, or null when
                // none does.
                return this.links.Find((NetworkLink link) => global::Csv.NameComparer.a(link.Name, name));
            }
        }
        public int Count => this.links.Count;
        /// <summary>
        /// Indexes the list directly, so an index out of range throws.
        /// </summary>
        public GalteZa.ILinkObject this[int index] => this.links[index];
        public IEnumerator<GalteZa.ILinkObject> GetEnumerator() => new global::App.Memory.CastEnumerator<NetworkLink, GalteZa.ILinkObject>(this.links);
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => new global::App.Memory.CastEnumerator<NetworkLink, GalteZa.ILinkObject>(this.links);
    }

    public override void LoadOldDefaultValuesForLoadFrom(global::AddInContexts.LoadContext
        context)
    {
        // Files older than version 83 get EvenlyIfPossible (the first rule, split evenly) as their old default for this property, set
        // before the base class applies its own old defaults.
        if (context.L() < 83)
            this.GetFacilityObject().HXJ = Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EvenlyIfPossible.ToString();
        base.LoadOldDefaultValuesForLoadFrom(context);
    }

    protected override void WriteAttributesToXml(System.Xml.XmlWriter
        writer, global::Parsing.XmlWriteContext context)
    {
        base.WriteAttributesToXml(writer, context);
        // Only false is written, since true is the field's starting value.
        if (!this.GetInputConstraintSource())
            global::Parsing.XmlHelper.a(writer, "RotationChangesLocation", this.GetInputConstraintSource());
    }

    protected override void ReadAttributesFromXml(System.Xml.XmlReader
        reader, global::AddInContexts.LoadContext context, Dictionary<string, string> attributes)
    {
        base.ReadAttributesFromXml(reader, context, attributes);
        // Files before version 229 have the flag set false; newer files have the attribute read
        // and passed to SetRotationChanges, which also updates the parent.
        if (context.L() < 229)
            this.SetRotationChanges(false);
        else
            global::Parsing.XmlHelper.A(reader, "RotationChangesLocation", this.ApplyRotationChangesLocation);
    }

    private void ApplyRotationChangesLocation(bool value) => this.SetRotationChanges(value);

    public GalteZa.IFixedObject Fixed {
        get
        {
            // Only an owner that is a BreakpointElement supplies a fixed object; any other owner,
            // or none, gives null.
            global::AgentModel.BreakpointElement attached = this.AttachedObject as global::AgentModel.BreakpointElement;
            if (attached != null)
                return attached.GetFacilityObject();
            return null;
        }
    }

    public override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.NodeInstance;
    public override global::App.Memory.ColorIndex AutoCompleteChoiceIconIndex => global::App.Memory.ColorIndex.Member8;

    /// <summary>
    /// Re-bind if it's changed</summary>
    internal void RebindExternalNode(global::App.Elements.ExternalNode node)
    {
        // The current external node is dereferenced below, so the node must already be bound and
        // node must not be null.
        var previous = this.BoundExternalNode;
        if (previous != node)
        {
            var previousClass = previous.NodeClassName;
            var newClass = node.NodeClassName;
            bool sameClass = false;
            // Two null class names count as the same class; if only one is null, it is replaced by
            // a class created from the parent's HXo, so a parent is needed then.
            if (previousClass == null && newClass == null)
                sameClass = true;
            else
            {
                if (previousClass == null) previousClass = NodeObject.CreateForContext(Parent.HXo);
                if (newClass == null) newClass = NodeObject.CreateForContext(Parent.HXo);
                sameClass = previousClass.HasSameIdentity(newClass);
            }

            if (!sameClass)
            {
                this.IsInHierarchyOf(newClass);
                // When the classes differ, the parent's definition registry, if present, swaps the
                // old class for the new one.
                if (Parent != null && Parent.GetDefinitionRegistry() != null)
                    Parent.GetDefinitionRegistry().ReplaceDefinition(previousClass, newClass);
            }

            // References are resolved against the previous node before the new node is stored, and
            // the parent then re-adds this node without raising events.
            node.ResolveReferences(this, previous);
            this.BoundExternalNode = node;
            if (Parent != null)
                Parent.AddNodeWithoutEvents(this);
        }
    }

    public override bool ShouldAlwaysWriteOutPropertyValue(global::App.Model.PropertyInstance property) {
        if (AttachedObject != null && BoundExternalNode != null) {
            // Uses the same override lookup as GetDefaultValueOverrideFor: any property the owner
            // supplies initial text for is always written out.
            global::ValueProviders.PendingOperation overrides = ((global::App.Facility.FacilityModel)AttachedObject.definition).GetInitialValues(BoundExternalNode, false);
            if (overrides != null && overrides.GetValueText(property.Name) != null) return true;
        }
        return base.ShouldAlwaysWriteOutPropertyValue(property);
    }
}
