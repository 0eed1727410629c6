namespace App.Facility
{
    using System.Collections.Generic;
    using System.Xml;
    using AddInContexts;
    using AddInRegistry;
    using Dorvetec.DorvetecEnums;
    using App.Diagnostics;
    using App.Elements;
    using Parsing;

    /// <summary>
    /// An object placed in a model (an instance of an object definition): an element of the model
    /// whose definition is itself a model, so while a run goes it has a run space of its own, kept
    /// among its parent run space's child run spaces.
    /// </summary>
    internal class AttachedObjectType : Element, global::GalteZa.IIntelligentObject
    {
        private FacilityModel definition;
        private global::Engine.Location2 location;
        private double yaw;
        private global::GalteZa.FacilitySize size;
        private readonly List<RuntimeWarning> runtimeWarnings = new List<RuntimeWarning>();
        private readonly global::App.ResourceLocations.UpdateLock updateLock = new global::App.ResourceLocations.UpdateLock(null);
        private AttachedObjectType attachmentParent;
        private readonly List<global::Engine.ValueKey> sizeList = new List<global::Engine.ValueKey>();

        /// <summary>The nodes placed with the object (its connectors); they move and turn with it.</summary>
        public readonly List<App.Containers.FacilityNode> AttachedNodes = new List<App.Containers.FacilityNode>();

        /// <summary>The objects placed on the object; they move and turn with it and are removed with it.</summary>
        public readonly List<AttachedObjectType> AttachedObjects = new List<AttachedObjectType>();

        public AttachedObjectType(FacilityModel definition, string name, ElementScope scope)
            : base(definition, name, scope)
        {
            this.definition = definition;
        }

        /// <summary>The object definition this is an instance of.</summary>
        public FacilityModel Definition => definition;

        /// <summary>
        /// The twenty properties FacilityModel.DefineSchema adds (ParentCostCenter to
        /// CurrentSizeIndex) take the slots after the element's; the object reads them by name, so
        /// the binding passes over them to the slots of a kind of object (AgentInstance).
        /// </summary>
        protected override int BindPropertyInstanceReferences(int idx) => base.BindPropertyInstanceReferences(idx) + 20;

        private FacilityModel resolvedDefinition;

        /// <summary>
        /// The definition the model's registry gave for the name of the object's definition when
        /// the object last resolved it; null when the name found none (or it was never resolved).
        /// </summary>
        public FacilityModel GetResolvedDefinition() => resolvedDefinition;

        /// <summary>
        /// Looks the name of the object's definition up in its model's definition registry again
        /// (a model of that name may have been renamed, added or removed).
        /// </summary>
        public void ResolveDefinition()
        {
            resolvedDefinition = Parent?.GetDefinitionRegistry()?.GetDefinitionByName(definition.Name);
        }

        /// <summary>
        /// Makes the object an instance of the replacement definition (a definition replaced by
        /// another, as the reference store swaps them): it leaves the old definition's instances for
        /// the new one's, and its values are made anew from the new definition's properties, each
        /// taking the value of the old property of the same name.
        /// </summary>
        public void ChangeDefinition(FacilityModel replacement)
        {
            if (replacement == null || ReferenceEquals(definition, replacement))
                return;
            definition.BX().Remove(this);
            definition = replacement;
            ((global::App.Model.ObjectInstance)this).definition = replacement;
            global::App.Model.TableRow previous = propertyGroup;
            propertyGroup = new global::App.Model.TableRow(replacement.Bw(), this, null, 0);
            foreach (global::App.Model.PropertyInstance value in previous)
            {
                global::App.Model.PropertyInstance target = propertyGroup[value.Name];
                if (target != null)
                    target.HXJ = value.HXJ;
            }
            replacement.BX().Add(this);
        }

        /// <summary>Whether the object is seen only in its own model (Private) or also where the model is used (Public).</summary>
        public ElementScope Scope
        {
            get => GetScope();
            set => SetScope(value);
        }

        /// <summary>The definition under the name the grid's model wrapper uses (the element the object is an instance of).</summary>
        public FacilityModel Element => definition;

        /// <summary>The definition under the name the table and ride-log code use for the model holding the property definitions.</summary>
        public FacilityModel Model => definition;

        /// <summary>The definition under the name the resource-usage code uses for the model holding the property definitions.</summary>
        public FacilityModel Container => definition;

        /// <summary>The definition under the name the allocation code uses.</summary>
        public FacilityModel GetObjectDefinition() => definition;

        /// <summary>The definition under its short name.</summary>
        public FacilityModel dVy => definition;

        /// <summary>The object's property values, one for each of its definition's property definitions, by index.</summary>
        public global::App.Model.TableRow Values => propertyGroup;

        /// <summary>The definition the property grid lists the object's properties by (the grid's property-bag definition).</summary>
        public global::App.Model.PropertyGridContext GridContext => ((global::App.Model.ObjectInstance)this).definition;

        /// <summary>The object's property values under the name the move and rotate code uses.</summary>
        public global::App.Model.TableRow GetPropertyValues() => propertyGroup;

        /// <summary>The object's property values under the name the resource-usage code uses.</summary>
        public global::App.Model.TableRow Properties => propertyGroup;

        /// <summary>The object's property values under their short name (indexed as its definition's property definitions).</summary>
        public global::App.Model.TableRow dVz => propertyGroup;

        /// <summary>The object's display category in the resource logs (DisplayCategory), evaluated through GetDisplayCategoryName.</summary>
        public global::App.Model.PropertyInstance GetDisplayInfo() => propertyGroup["DisplayCategory"];

        /// <summary>The cost center the object's costs roll up to (ParentCostCenter), under its short name.</summary>
        public global::App.Elements.ObjectReferenceProperty CG() => propertyGroup["ParentCostCenter"] as global::App.Elements.ObjectReferenceProperty;

        /// <summary>The object's capacity type (fixed or by work schedule), under its short name.</summary>
        public global::App.Model.PropertyInstance Cl() => propertyGroup["CapacityType"];

        public global::App.Model.PropertyInstance Capacity() => Cl();

        /// <summary>The object's initial capacity (used with a fixed capacity type).</summary>
        public global::App.Storage.ExpressionProperty InitialCapacityProperty() => propertyGroup[FacilityModel.InitialCapacity] as global::App.Storage.ExpressionProperty;

        /// <summary>The state whose value picks the object's current entry of its size list while it runs (CurrentSizeIndex).</summary>
        public StateReference CurrentSizeIndexProperty() => propertyGroup["CurrentSizeIndex"] as StateReference;

        /// <summary>The object's size state (its model's Size state, as the object holds its value); null when it has none.</summary>
        public DimensionState GetSizeState() => States?.Find(state => state is DimensionState) as DimensionState;

        /// <summary>The object's size list: the sizes its current size index picks among while it runs; a copy of the object takes the same list.</summary>
        public List<global::Engine.ValueKey> GetSizeList() => sizeList;

        /// <summary>The work schedule the object's capacity follows when its capacity type is by work schedule.</summary>
        public global::App.Tables.PropertyAccessor InitialWorkScheduleProperty() => propertyGroup["InitialWorkSchedule"] as global::App.Tables.PropertyAccessor;

        /// <summary>The days that differ from the object's work schedule (date and day pattern per row), under its short name.</summary>
        public global::App.Properties.RepeatGroup Cm() => propertyGroup["WorkDayExceptions"] as global::App.Properties.RepeatGroup;

        public global::App.Properties.RepeatGroup WorkDayExceptions() => Cm();

        /// <summary>The periods that differ from the object's work schedule (start, end, kind, value and cost multiplier per row), under its short name.</summary>
        public global::App.Properties.RepeatGroup CN() => propertyGroup["WorkPeriodExceptions"] as global::App.Properties.RepeatGroup;

        public global::App.Properties.RepeatGroup WorkPeriodExceptions() => CN();

        /// <summary>The cost rate of the object's idle capacity (its capacity not utilized).</summary>
        public global::App.Storage.ExpressionProperty ResourceIdleCostRateProperty() => propertyGroup["ResourceIdleCostRate"] as global::App.Storage.ExpressionProperty;

        /// <summary>The cost charged each time the object is used.</summary>
        public global::App.Storage.ExpressionProperty ResourceCostPerUseProperty() => propertyGroup["ResourceCostPerUse"] as global::App.Storage.ExpressionProperty;

        /// <summary>The cost rate while the object's capacity is utilized.</summary>
        public global::App.Storage.ExpressionProperty ResourceUsageCostRateProperty() => propertyGroup["ResourceUsageCostRate"] as global::App.Storage.ExpressionProperty;

        /// <summary>Whether the object's resource usage is logged.</summary>
        public global::App.Storage.BooleanProperty LogResourceUsageProperty() => propertyGroup["LogResourceUsage"] as global::App.Storage.BooleanProperty;

        /// <summary>Whether the object's resource usage is logged (and so shown in the schedule), under the name the schedule's object descriptor uses.</summary>
        public global::App.Storage.BooleanProperty GridOptions() => LogResourceUsageProperty();

        /// <summary>Whether the object's resource usage counts among the plan's resource constraints (IncludeInPlanResourceConstraints).</summary>
        public global::App.Storage.BooleanProperty GetProjectSymbolType() => propertyGroup["IncludeInPlanResourceConstraints"] as global::App.Storage.BooleanProperty;

        /// <summary>The expression giving the name the object shows while it runs (its custom display name).</summary>
        public global::App.Storage.ExpressionProperty DisplayNameProperty() => propertyGroup["DisplayName"] as global::App.Storage.ExpressionProperty;

        /// <summary>The rule the object ranks the requests waiting for it by.</summary>
        public global::App.Model.PropertyInstance RankingRuleProperty() => propertyGroup["RankingRule"];

        /// <summary>The expression the ranking rule ranks the waiting requests by.</summary>
        public global::App.Storage.ExpressionProperty RankingExpressionProperty() => propertyGroup["RankingExpression"] as global::App.Storage.ExpressionProperty;

        /// <summary>The rule the object chooses among waiting requests by while it runs.</summary>
        public global::App.Bindings.RuleReferenceProperty DynamicSelectionRuleProperty() => propertyGroup["DynamicSelectionRule"] as global::App.Bindings.RuleReferenceProperty;

        /// <summary>The cost the object starts a run with, under its short name.</summary>
        public global::App.Storage.ExpressionProperty Cg() => propertyGroup["InitialCost"] as global::App.Storage.ExpressionProperty;

        /// <summary>The cost rate the object starts a run with, under its short name.</summary>
        public global::App.Storage.ExpressionProperty CH() => propertyGroup["InitialCostRate"] as global::App.Storage.ExpressionProperty;

        /// <summary>Whether the object's definition has changed (is dirty), so an interactive run of it is stale.</summary>
        public bool HasDefinitionChanges() => definition != null && definition.HasChanges();

        /// <summary>The user's notes on the object (its description), shown with its symbol's user data.</summary>
        public string cA() => Description;

        /// <summary>The object this one is attached to, which shows the label in its place; null when it stands alone.</summary>
        public AttachedObjectType CQ() => attachmentParent;

        /// <summary>The object that holds this one, when it is one that takes notice of what it holds (FacilityModel's restore).</summary>
        public IObjectContainer GetContainer() => attachmentParent as IObjectContainer;

        /// <summary>The dynamic agent the object is attached to; null when it is not an agent's.</summary>
        public AttachedObjectType GetDynamicAgent() => attachmentParent;

        /// <summary>The object's nodes, one for each external node of its definition and in the same order.</summary>
        public List<App.Containers.FacilityNode> LocalNodes => AttachedNodes;

        /// <summary>The object's nodes under their short name (indexed as the definition's external nodes).</summary>
        public List<App.Containers.FacilityNode> Gqx => AttachedNodes;

        /// <summary>The object this one is placed on; null when it stands on the facility itself.</summary>
        public AttachedObjectType GetAttachmentParent() => attachmentParent;

        /// <summary>
        /// The object this one was placed with (the owner whose object-reference properties name it
        /// and hear when it moves): the object it is placed on.
        /// </summary>
        public AttachedObjectType GetParentInstance() => attachmentParent;

        /// <summary>
        /// The object-reference value that made this object and binds it (the element's Owner): its
        /// Bv() is the reference property, and a replaced or moved object is passed on to it.
        /// </summary>
        public global::App.Elements.ObjectReferenceProperty CZ() => Owner;

        /// <summary>
        /// The definition lost the node (DetachNode): the object's connector bound to it leaves the
        /// object's nodes, unbound, and a link records where it was (the object, its name and its
        /// place among the object's nodes) so that putting the node back reattaches it. When
        /// recursive, the connector is also removed from the model and the link holds the record
        /// that brings it back; otherwise it stays in the model, found again by its name.
        /// </summary>
        internal void OnNodeDetached(ExternalNode node, bool recursive, List<FacilityModel.NodeLink> links)
        {
            for (int index = AttachedNodes.Count - 1; index >= 0; index--)
            {
                App.Containers.FacilityNode attached = AttachedNodes[index];
                if (!ReferenceEquals(attached.HIw, node))
                    continue;
                AttachedNodes.RemoveAt(index);
                FacilityModel.NodeLink link = new FacilityModel.NodeLink();
                link.Owner = this;
                link.Name = attached.InstanceName;
                link.Label = attached.InstanceName;
                link.Priority = index;
                attached.HIw = null;
                attached.HIX = null;
                if (recursive && Parent != null)
                    link.Handler = Parent.RemoveObjectInstance(attached);
                links.Add(link);
            }
        }

        /// <summary>The definition put another node in the place of one (ReplaceExternalNodeAt): the object's connector bound to the old node is bound to the new one.</summary>
        internal void OnNodeReplaced(ExternalNode previous, ExternalNode replacement)
        {
            foreach (App.Containers.FacilityNode attached in AttachedNodes)
            {
                if (ReferenceEquals(attached.HIw, previous))
                    attached.HIw = replacement;
            }
        }

        /// <summary>The object's nodes, matched by index to its definition's external nodes.</summary>
        public List<App.Containers.FacilityNode> ExternalNodes => AttachedNodes;

        /// <summary>The facility the object stands in; null while it stands in none.</summary>
        public FacilityModel Facility => Parent;

        /// <summary>The facility the object stands in, under its short name.</summary>
        public FacilityModel HXP => Parent;

        /// <summary>Places the object on another (null: on the facility itself); that object keeps it among its attached objects.</summary>
        public void SetAttachmentParent(AttachedObjectType parent)
        {
            attachmentParent = parent;
            parent?.AttachedObjects.Add(this);
        }

        /// <summary>Held while the object is being registered or restored, so that refreshes of it wait.</summary>
        public global::App.ResourceLocations.UpdateLock GetUpdateLock() => updateLock;

        /// <summary>The object's update lock under its short name.</summary>
        public global::App.ResourceLocations.UpdateLock Cu() => updateLock;

        /// <summary>The objects placed on the object, under the name the move and rotate code uses.</summary>
        public List<AttachedObjectType> AttachedElements => AttachedObjects;

        /// <summary>The objects placed on the object, under the name the scaling code uses.</summary>
        public List<AttachedObjectType> Children => AttachedObjects;

        /// <summary>The objects placed on the object, under their short name (where the object's reference properties add the objects they create).</summary>
        public List<AttachedObjectType> GqY => AttachedObjects;

        /// <summary>Where the object stands in the facility; setting it places the object as <see cref="SetLocation"/> does.</summary>
        public global::GalteZa.FacilityLocation Location
        {
            get => new global::GalteZa.FacilityLocation(location.X, location.Y, location.Z);
            set => SetLocation(new global::Engine.Location2(value.X, value.Y, value.Z), global::PropertyGrid.ValueMode.Standard);
        }

        /// <summary>Where the object stands, as the model's own location (the old location a kind's transform is given).</summary>
        public global::Engine.Location2 GRb => location;

        /// <summary>Where the object stands, as the model's own location (the point the rotate code turns objects about).</summary>
        public global::Engine.Location2 Position => location;

        /// <summary>The location a run space of the object starts at: where the object stands.</summary>
        public global::Engine.Location2 InitialLocation => location;

        /// <summary>
        /// Places the object: the kind's transform gives the location it takes, and the facility then
        /// moves what is attached to the object by the same offset.
        /// </summary>
        public void SetLocation(global::Engine.Location2 newLocation, global::PropertyGrid.ValueMode mode)
        {
            global::Engine.Location2 placed = TransformSetFacilityLocation(newLocation, mode);
            global::App.Memory.DoubleVector3 offset = placed - location;
            location = placed;
            Parent?.TransferElement(this, placed, offset, mode);
        }

        /// <summary>Places the object at a location (as <see cref="SetLocation"/>), under its short name.</summary>
        public void a(global::Engine.Location2 newLocation, global::PropertyGrid.ValueMode mode)
        {
            SetLocation(newLocation, mode);
        }

        /// <summary>Places the object at a location (as <see cref="SetLocation"/>).</summary>
        public void MoveTo(global::Engine.Location2 newLocation, global::PropertyGrid.ValueMode mode)
        {
            SetLocation(newLocation, mode);
        }

        /// <summary>The object's turn about the vertical axis, in degrees.</summary>
        public double Yaw
        {
            get => yaw;
            set => SetYaw(value);
        }

        public void SetYaw(double value)
        {
            yaw = value;
        }

        /// <summary>Turns the object (as <see cref="SetYaw"/>), under its short name.</summary>
        public void E(double value)
        {
            SetYaw(value);
        }

        /// <summary>The object's length, width and height.</summary>
        public global::GalteZa.FacilitySize Size
        {
            get => size;
            set => SetSize(value.Length, value.Width, value.Height);
        }

        public void SetSize(double length, double width, double height)
        {
            size = new global::GalteZa.FacilitySize(length, width, height);
        }

        /// <summary>The object's length, width and height, as the model's own size.</summary>
        public ObjectSize GetObjectSize() => new ObjectSize(size.Length, size.Width, size.Height);

        /// <summary>Sizes the object (as <see cref="SetSize"/>), under its short name.</summary>
        public void A(double length, double width, double height)
        {
            SetSize(length, width, height);
        }

        /// <summary>The object's size state changed (from the previous dimensions): the object takes its new length, width and height.</summary>
        public void OnDimensionsChanged(DimensionState state, global::Parsing.Scale previous)
        {
            SetSize(state.GetLength(), state.GetWidth(), state.GetHeight());
        }

        /// <summary>
        /// A node of the object's definition moved (to location, in the definition): the object's
        /// node bound to it moves with it, placed as when the object was placed (the node's place in
        /// the definition, plus the offset the facility gives for the node, from the object's location).
        /// </summary>
        public void OnNodeMoved(ExternalNode node, global::Engine.Location2 location)
        {
            foreach (App.Containers.FacilityNode attached in AttachedNodes)
            {
                if (attached.BoundExternalNode == node)
                    attached.a(GRb + (location - default(global::Engine.Location2)) + Parent.QueryNodePosition(attached), global::PropertyGrid.ValueMode.Alternate);
            }
        }

        /// <summary>Forgets the warnings the last run gave about the object.</summary>
        public void ClearRuntimeWarnings()
        {
            runtimeWarnings.Clear();
        }

        /// <summary>Keeps a warning a run gave about the object.</summary>
        public void AddRuntimeWarning(RuntimeWarning warning)
        {
            runtimeWarnings.Add(warning);
        }

        /// <summary>Adds the object's run warnings to a list.</summary>
        public void CollectRuntimeWarnings(List<RuntimeWarning> warnings)
        {
            warnings.AddRange(runtimeWarnings);
        }

        /// <summary>Whether the object keeps the warning, so a run does not report it for the object.</summary>
        public bool HasRuntimeWarning(RuntimeWarning warning)
        {
            return runtimeWarnings.Contains(warning);
        }

        /// <summary>An object has no element icon of its own (lists show it by its kind).</summary>
        public override int IconIndex => -1;

        /// <summary>Whether the object may be renamed in the facility view; kinds whose name is derived refuse.</summary>
        public virtual bool CanChangeName => true;

        /// <summary>Whether the property grid shows the object's size; kinds without one hide it.</summary>
        protected virtual bool ShowSizeProperty => true;

        /// <summary>Whether the property grid shows the object's position and orientation; kinds without them hide them.</summary>
        protected virtual bool ShowPositionAndOrientationProperties => true;

        /// <summary>Whether the property grid shows the object's size list index; kinds without one hide it.</summary>
        protected virtual bool ShowSizeListIndex => true;

        /// <summary>The location an object set in the facility takes for the one asked for; the base places it where asked.</summary>
        protected virtual global::Engine.Location2 TransformSetFacilityLocation(global::Engine.Location2 location, global::PropertyGrid.ValueMode mode)
        {
            return location;
        }

        /// <summary>Whether turning the object moves it (its nodes then stay where they are); a plain object turns in place.</summary>
        public virtual bool GetRotationChangesLocation() => false;

        /// <summary>Hears that the object's facility location and orientation were set up; the base has nothing to refresh.</summary>
        protected virtual void OnInitializeFacilityLocation(double x, double y, double z, global::App.Memory.DoubleVector3 orientation)
        {
        }

        /// <summary>The run space of the object inside its parent's run space.</summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentObjectRunSpace, SimulationRun runContext)
        {
            return new ObjectRunSpace(parentObjectRunSpace, runContext, this);
        }

        /// <summary>An object's run space is kept among the parent's child run spaces, at the object's run-space index.</summary>
        protected override ElementRunSpace GetRunSpaceOutOfParent(ObjectRunSpace parentObjectRunSpace)
        {
            return parentObjectRunSpace.ChildRunSpaces[RunSpaceIndex];
        }

        /// <summary>
        /// Clears the object's results and rebuilds the parent's child run spaces without it; when
        /// it was the only one the array is left empty.
        /// </summary>
        public override void RemoveExistingRunSpace(ObjectRunSpace parentObjectRunSpace)
        {
            ElementRunSpace existing = GetRunSpace(parentObjectRunSpace);
            if (existing == null)
            {
                return;
            }
            existing.Clear(ResultKind.Member1);
            List<ObjectRunSpace> remaining = new List<ObjectRunSpace>(parentObjectRunSpace.ChildRunSpaces.Length);
            foreach (ObjectRunSpace child in parentObjectRunSpace.ChildRunSpaces)
            {
                if (child != existing)
                {
                    remaining.Add(child);
                }
            }
            parentObjectRunSpace.ChildRunSpaces = remaining.ToArray();
        }

        /// <summary>
        /// Makes the object's run space in a parent run space that is already running, places it at
        /// the object's run-space index and then initializes it.
        /// </summary>
        public override void AddNewRunSpace(ObjectRunSpace parentObjectRunSpace)
        {
            ObjectRunSpace added = (ObjectRunSpace)CreateElementRunSpace(parentObjectRunSpace, ((ElementRunSpace)parentObjectRunSpace).GetRunSpaceContext());
            if (parentObjectRunSpace.ChildRunSpaces != null)
            {
                parentObjectRunSpace.ChildRunSpaces = InsertItem(parentObjectRunSpace.ChildRunSpaces, added, RunSpaceIndex);
            }
            else
            {
                parentObjectRunSpace.ChildRunSpaces = new[] { added };
            }
            ((ElementRunSpace)added).Initialize(doPositioning: true, calledDuringRuntimeAdded: true);
        }

        /// <summary>
        /// Writes the object's element: the attributes of its kind first, then what every element
        /// writes, then the child elements of its kind.
        /// </summary>
        protected override void WriteWholeBodyToXml(XmlWriter writer, XmlWriteContext context)
        {
            WriteAttributesToXml(writer, context);
            base.WriteWholeBodyToXml(writer, context);
            WriteBodyToXml(writer, context);
        }

        /// <summary>Writes the attributes a kind of object saves on its element; the base saves where it stands.</summary>
        protected virtual void WriteAttributesToXml(XmlWriter writer, XmlWriteContext context)
        {
            global::Parsing.XmlHelper.WriteAttribute(writer, "Location", location.ToString());
        }

        /// <summary>Reads where the object stands, as WriteAttributesToXml saved it.</summary>
        protected override void ReadAttributesFromXml(XmlReader reader, LoadContext context, Dictionary<string, string> readOnlyItems)
        {
            global::Parsing.XmlHelper.ReadAttribute(reader, "Location", (string text) => { if (global::Engine.Location2.TryParse(text, out global::Engine.Location2 saved)) a(saved, global::PropertyGrid.ValueMode.Alternate); });
        }

        /// <summary>Writes the child elements a kind of object saves: the base writes what the kind of save keeps beside the object.</summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, XmlWriteContext context)
        {
            context.WriteAdditionalInformationFor(writer, this);
        }

        /// <summary>
        /// Reads a placed object from its element (as <see cref="Element.WriteElementXml"/> wrote it):
        /// an instance of the object definition its Type names is placed in the facility and reads the
        /// rest. Null when the reader is not on an Element or it names no object definition the facility knows.
        /// </summary>
        public static AttachedObjectType ReadInstance(XmlReader reader, LoadContext context, FacilityModel facility)
        {
            reader.MoveToContent();
            if (reader.Name != "Element")
                return null;
            string typeName = reader.GetAttribute("Type");
            if (string.IsNullOrEmpty(typeName))
                return null;
            // A class of the project's being read is not one of its models yet: the load knows it.
            FacilityModel objectDefinition = facility.FindDefinition(typeName, true) ?? context.ResolveDefinition(typeName, context, null, true, false);
            if (objectDefinition == null)
                return null;
            // The temporary unique name is replaced by the saved name in ReadFromXml; a link is
            // placed between the nodes its element names.
            AttachedObjectType instance = objectDefinition is global::App.Links.LinkElement link
                ? global::App.Containers.NetworkLink.CreateFromXml(reader, context, link, facility)
                : facility.AddElement(objectDefinition, facility.GetUniqueName(objectDefinition.Name), ElementScope.Private);
            instance?.ReadFromXml(reader, context);
            return instance;
        }

        /// <summary>
        /// Reads one child element of the object's element; true when it was taken. The base takes
        /// what the kind of load keeps beside the object.
        /// </summary>
        protected override bool ReadBodyFromXml(XmlReader reader, LoadContext context)
        {
            return context.ReadAdditionalInformationFor(reader, this);
        }
    }
}
