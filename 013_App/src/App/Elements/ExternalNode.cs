/*
 * Holds one external node in a facility model: five properties taken by position from the property
 * group (node class, input logic type, node, station, container), plus a location, a rotation
 * flag, an id string and a lazily built collection of initial values. Setters for location,
 * rotation, name and node class report to the parent FacilityModel so it can move, rename or
 * rebuild the node. WriteXml4 writes an ExternalNode element whose attributes and children ReadXml
 * reads back, and LoadNode first asks the model for a new node through AddNode and then fills it.
 * ResolveReferences copies this element's initial values onto a FacilityNode, but only where that
 * node still holds the value the source element would give it.
 */
using System;
using System.Linq;
using System.Xml;
using AddInContexts;
using App.Bindings;
using App.Containers;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tables;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Elements
{
    class ExternalNode : ObjectInstance, GalteZa.IExternalNode
    {
        public enum LoadMode
        {
            Assign,
            Unique
        }

        public int elementIndex = -1;

        public const string ElementTag = "ExternalNode";

        private NodeClassValue nodeClassProperty;

        private EnumPropertyItem inputLogicTypeProperty;

        private NodeProperty nodeProperty;

        private ObjectReferenceProperty stationProperty;

        private ObjectReferenceProperty containerProperty;

        /// <summary>
        /// Built on the first GetInitialValues call and then reused; GetGridPropertyItemList and
        /// ResolveReferences prefer the collection the FacilityModel returns and use this one only
        /// as a fallback.
        /// </summary>
        private PendingOperation initialValues;

        public const string InitialValuesTag = "InitialValues";

        public const string InitialValueTag = "InitialValue";

        /// <summary>
        /// Starts as true; WriteXml4 writes the attribute only when it is false, and ReadXml forces
        /// it to false when context.L() is below 229.
        /// </summary>
        private bool rotationChangesLocation = true;

        public NodeClassValue GetNodeClassProperty()
        {
            return nodeClassProperty;
        }

        public EnumPropertyItem GetInputLogicTypeProperty()
        {
            return inputLogicTypeProperty;
        }

        public NodeProperty GetNodeProperty()
        {
            return nodeProperty;
        }

        public ObjectReferenceProperty GetStationProperty()
        {
            return stationProperty;
        }

        public ObjectReferenceProperty GetContainerProperty()
        {
            return containerProperty;
        }

        public bool GetRotationChangesLocation()
        {
            return rotationChangesLocation;
        }

        public void SetRotationChangesLocation(bool value)
        {
            rotationChangesLocation = value;
            // With no parent the flag is only stored; with one, the model also receives Update
            // with change kind glt.
            Parent?.Update(FacilityModel.ChangeKind.glt);
        }

        /// <summary>
        /// Location2.bif is the starting value, and WriteXml4 leaves the Location attribute out
        /// while the location still equals it.
        /// </summary>
        private Location2 location = Location2.bif;

        public Location2 GetLocation()
        {
            return location;
        }

        public void SetLocation(Location2 value)
        {
            // Skipping equal values keeps MoveNode from running when nothing changed; the parent
            // receives this node together with the value it had before the change.
            if (location != value)
            {
                var previous = location;
                location = value;
                if (Parent is not null)
                    Parent.MoveNode(this, previous);
            }
        }

        /// <summary>
        /// The five casts assume the group's first five items have these types in this order, which
        /// is the order ExternalNodeFactory adds its definitions; any other order throws
        /// InvalidCastException here.
        /// </summary>
        public ExternalNode(ExternalNodeFactory factory, string name)
            : base(factory, name)
        {
            elementIndex = -1;
            nodeClassProperty = (NodeClassValue)propertyGroup[0];
            inputLogicTypeProperty = (EnumPropertyItem)propertyGroup[1];
            nodeProperty = (NodeProperty)propertyGroup[2];
            stationProperty = (ObjectReferenceProperty)propertyGroup[3];
            containerProperty = (ObjectReferenceProperty)propertyGroup[4];
            // A fresh GUID serves as the id until CaptureId, SetId or ReadXml replaces it.
            id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Adds the name and description to the general category, then the base items, then one
        /// button row in the initial-values category that shows how many initial values exist.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            PropertyGridItem generalCategory = items.AddCategory(ResourceStrings.DE());
            PropertyGridItem initialValuesCategory = items.AddCategory(ResourceStrings.cP());
            generalCategory.A(true);
            items.Add(new PropertyGridItem(ResourceStrings.Ri(), generalCategory, InstanceName, null, PropertyGridFeel.none, ResourceStrings.RI(), new GridPropertyBase<string>(
                () => InstanceName,
                value => { InstanceName = value; },
                (string value, ref string error) => IsValidInstanceName(value, false, ref error)
            )));
            items.Add(new PropertyGridItem(ResourceStrings.Rh(), generalCategory, Description, Description, PropertyGridFeel.multilineedit, ResourceStrings.RH(), new GridPropertyBase<string>(
                () => Description, value => { Description = value; }
            )));
            base.GetGridPropertyItemList(items, context);
            FacilityModel model = context as FacilityModel;
            // The model's collection is used first; if the context is not a FacilityModel, or the
            // model returns null, the element's own cached collection is used instead.
            PendingOperation rows = model?.GetInitialValues(this, true) ?? GetInitialValues();

            // This getter rebuilds the text on every call, for example "3 Rows" for three entries,
            // while the two strings passed directly record the count only at the time the row is
            // built.
            Func<string> rowCountText = () => GetRowCountText(rows);
            // The setter ignores what it is given, and the second-to-last delegate hands the
            // collection itself to the grid row.
            PropertyGridItem rowsItem = new PropertyGridItem(ResourceStrings.Pu(), initialValuesCategory,
                GetRowCountText(rows),
                GetRowCountText(rows),
                PropertyGridFeel.button, ResourceStrings.PU(),
                new GridPropertyBase<string>(
                rowCountText,
                value => { },
                null,
                null,
                null,
                null,
                null,
                () => rows,
                null));

            rowsItem.SetDynamic(true);
            items.Add(rowsItem);
            return items;
        }

        public PendingOperation GetInitialValues()
        {
            // The collection is created once, with whatever Parent is set at that moment as its
            // model.
            return initialValues ??= CreateInitialValues(Parent);
        }

        public PendingOperation CreateInitialValues(FacilityModel model)
        {
            // The lambda runs later, not here; when no node class is selected it falls back to
            // NodeObject.GetFromContext(model.HXo).
            return new PendingOperation(model, false, () => NodeClassName == null ? NodeObject.GetFromContext(model.HXo).Bw() : NodeClassName.Bw(), null);
        }

        private string GetRowCountText(PendingOperation rows)
        {
            // A null collection reads as "0 Rows".
            return $@"{rows?.Count ?? 0} Rows";
        }

        public override void PropertyUpdating(PropertyInstance property)
        {
            base.PropertyUpdating(property);
        }

        /// <summary>
        /// A change to the node class, while the node belongs to a model, removes the node from the
        /// parent before ChangeNodeClass gets the class from bh() and the new value. The base
        /// method runs in every case, but its result is returned only when no ChangeNodeClass
        /// result exists.
        /// </summary>
        public override object PropertyUpdated(PropertyInstance property, bool flag, object value)
        {
            object result = null;
            if (property == GetNodeClassProperty() && Parent is not null)
            {
                Parent.RemoveNode(this);
                result = Parent.ChangeNodeClass(this, GetNodeClassProperty().bh(), value);
            }
            object baseResult = base.PropertyUpdated(property, flag, value);
            result ??= baseResult;
            return result;
        }

        /// <summary>
        /// Kept apart from InstanceName: it is a GUID by default, CaptureId or ReadXml can set it
        /// to the name, and it is written as the ID attribute.
        /// </summary>
        private string id;

        public override string InstanceName
        {
            get
            {
                return base.InstanceName;
            }
            set
            {
                // The old name is read before assignment so the parent's RenameExternalNode gets
                // the name the node had before.
                var oldName = InstanceName;
                base.InstanceName = value;
                if (Parent is not null)
                    Parent.RenameExternalNode(this, oldName);
                // The change event is raised even when there is no parent.
                RaisePropertyChanged(ResourceStrings.Ri());
            }
        }

        public NodeObject NodeClassName
        {
            get
            {
                return nodeClassProperty.bh();
            }
            set
            {
                // Only the name is stored in HXJ; a null value throws NullReferenceException.
                nodeClassProperty.HXJ = value.Name;
                RaisePropertyChanged(nodeClassProperty.Name);
            }
        }

        public NodeInputLogicType GetInputLogicType()
        {
            // The cast relies on the factory building this definition with
            // typeof(NodeInputLogicType).
            return (NodeInputLogicType)GetInputLogicTypeProperty().SelectedEnumValue;
        }

        public void SetInputLogicType(NodeInputLogicType value)
        {
            // The enum is stored by its name, which matches how the factory writes its default
            // string.
            inputLogicTypeProperty.HXJ = value.ToString();
            RaisePropertyChanged(inputLogicTypeProperty.Name);
        }

        public FacilityNode GetNode()
        {
            return nodeProperty.bK();
        }

        public void SetNode(FacilityNode value)
        {
            // As with the other reference setters, only the InstanceName is stored, and a null
            // argument throws NullReferenceException.
            nodeProperty.HXJ = value.InstanceName;
            RaisePropertyChanged(nodeProperty.Name);
        }

        public StationElement GetStation()
        {
            return (StationElement)stationProperty.bh();
        }

        public void SetStation(StationElement value)
        {
            stationProperty.HXJ = value.InstanceName;
            RaisePropertyChanged(stationProperty.Name);
        }

        public Container2 GetContainer()
        {
            return (Container2)containerProperty.bh();
        }

        public void SetContainer(Container2 value)
        {
            containerProperty.HXJ = value.InstanceName;
            RaisePropertyChanged(containerProperty.Name);
        }

        public string Name
        {
            get { return InstanceName; }
            set { InstanceName = value; }
        }

        /// <summary>
        /// Returns null when the model is not a FacilityModel; unlike the grid code, it does not
        /// fall back to the element's own collection.
        /// </summary>
        public GalteZa.IElementReferenceInitialValuesCollection GetInitialPropertyValues(GalteZa.IModel model)
        {
            var facilityModel = model as FacilityModel;
            return facilityModel?.GetInitialValues(this, true);
        }

        public string GetId()
        {
            return id;
        }

        public void CaptureId()
        {
            // Copies the current name once; later renames leave the id unchanged.
            id = InstanceName;
        }

        public void SetId(string value)
        {
            id = value;
        }

        /// <summary>
        /// ReadXml reads Name, Description, Location and ID back as attributes, so they come before
        /// the property group and initial-value children. An empty description, the bif location
        /// and a true rotation flag are left out.
        /// </summary>
        public void WriteXml4(XmlWriter writer, XmlWriteContext context)
        {
            writer.WriteStartElement(ElementTag);
            XmlHelper.a(writer, "Name", InstanceName);
            if (Description is not null && Description.Length > 0)
                XmlHelper.a(writer, "Description", Description);
            if (GetLocation() != Location2.bif)
                XmlHelper.a(writer, "Location", GetLocation().A());
            XmlHelper.a(writer, "ID", GetId());
            if (!GetRotationChangesLocation())
                XmlHelper.a(writer, "RotationChangesLocation", GetRotationChangesLocation());
            propertyGroup.C(writer, context);
            PendingOperation values = GetInitialValues();
            values?.WriteXml(writer, InitialValuesTag, InitialValueTag);
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader, LoadContext context, LoadMode mode)
        {
            // The first callback handles the element's attributes; the second is offered each
            // child and returns true when the property group or the initial values consumed it.
            XmlHelper.A(reader, ElementTag, elementReader =>
            {
                string name = elementReader.GetAttribute("Name");
                // The name changes only when NameComparer finds it different. In Unique mode with
                // a parent, Parent.GetUniqueName supplies the name; in Assign mode or without a
                // parent, the stored name is used as it is.
                if (!string.IsNullOrEmpty(name) && !NameComparer.a(InstanceName, name))
                {
                    InstanceName = Parent != null && mode == LoadMode.Unique ? Parent.GetUniqueName(name, false) : name;
                }
                string description = elementReader.GetAttribute("Description");
                if (!string.IsNullOrEmpty(description))
                    Description = description;
                string locationText = elementReader.GetAttribute("Location");
                if (!string.IsNullOrEmpty(locationText))
                {
                    Location2 parsed = Location2.bif;
                    // A location that fails to parse leaves the current location unchanged.
                    if (Location2.TryParse(locationText, out parsed))
                        SetLocation(parsed);
                }
                // The id first takes the name just read, so an element without an ID attribute
                // ends up with its name as id.
                id = InstanceName;
                XmlHelper.A(elementReader, "ID", (string value) => id = value);
                // Below 229 the attribute is not consulted and rotation becomes false, which also
                // notifies the parent through SetRotationChangesLocation.
                if (context.L() < 229)
                {
                    SetRotationChangesLocation(false);
                }
                else
                    XmlHelper.A(reader, "RotationChangesLocation", value => SetRotationChangesLocation(value));
            }, elementReader =>
            {
                if (propertyGroup.ReadXml(reader, context))
                    return true;
                // This may create the cached collection on first use, binding it to the Parent
                // present during loading.
                if (GetInitialValues() != null && GetInitialValues().ReadXml(reader, InitialValuesTag, InitialValueTag))
                    return true;
                return false;
            });
        }

        /// <summary>
        /// Only an element named ExternalNode yields a node, created by model.AddNode; any other
        /// element returns null, and the reader is not moved in either case.
        /// </summary>
        public static ExternalNode ReadNode(XmlReader reader, FacilityModel model)
        {
            ExternalNode node = null;
            if (reader.Name == ElementTag)
            {
                node = model.AddNode();
                return node;
            }
            else
                return node;
        }

        /// <summary>
        /// Returns null without reading anything when the reader is not on an ExternalNode element.
        /// </summary>
        public static ExternalNode LoadNode(XmlReader reader, LoadContext context, FacilityModel model, LoadMode mode)
        {
            ExternalNode node = ReadNode(reader, model);
            if (node is not null)
            {
                node.ReadXml(reader, context, mode);
                return node;
            }
            return null;
        }

        internal void NotifyRemoved()
        {
            // Requires Parent to be non-null; otherwise this throws NullReferenceException.
            Parent.RemoveNode(this);
        }

        /// <summary>
        /// Takes both collections from the FacilityModel behind node.HIX.definition when there is
        /// one, otherwise each element's own cached collection, and passes them to
        /// ApplyInitialValues.
        /// </summary>
        internal void ResolveReferences(FacilityNode node, ExternalNode source)
        {
            var model = node.HIX.definition as FacilityModel;
            PendingOperation ownValues = model?.GetInitialValues(this, false) ?? GetInitialValues();
            PendingOperation sourceValues;
            if (model is not null)
            {
                sourceValues = model.GetInitialValues(source, false);
            }
            else
            {
                sourceValues = null;
            }
            sourceValues ??= source.GetInitialValues();

            ApplyInitialValues(node, ownValues, sourceValues);
        }

        /// <summary>
        /// Each named entry is resolved against the node: "Speed" finds a top-level property, while
        /// "Group.Speed" finds the Speed cell in the first row of repeat group Group. Names with
        /// more than two parts, unknown names, and repeat groups without rows are skipped.
        /// </summary>
        private void ApplyInitialValues(FacilityNode node, PendingOperation ownValues, PendingOperation sourceValues)
        {
            foreach (NameValueProperty item in ownValues.GetValues().Where(value => !string.IsNullOrWhiteSpace(value.GetPropertyName())))
            {
                string[] pathParts = item.GetPropertyName().Split('.');
                PropertyInstance property = null;
                PropertyDefinitionSet definitions = null;

                if (pathParts.Length == 1)
                {
                    property = node.propertyGroup.A(candidate => NameComparer.a(candidate.Name, pathParts[0]), RuleOrigin.Cod);
                    if (property != null)
                    {
                        definitions = node.propertyGroup.dvo;
                    }
                }
                else if (pathParts.Length == 2)
                {
                    RepeatGroup repeatGroup = node.propertyGroup.A(candidate => NameComparer.a(candidate.Name, pathParts[0]), RuleOrigin.Cod) as RepeatGroup;
                    if (repeatGroup != null && repeatGroup.fdk.Count > 0)
                    {
                        TableRow row = repeatGroup.fdk[0];
                        property = row.A(candidate => NameComparer.a(candidate.Name, pathParts[1]), RuleOrigin.Cod);
                        if (property != null)
                        {
                            definitions = row.dvo;
                        }
                    }
                }

                if (property != null)
                {
                    // The expected value is the source entry with the same name, passed through
                    // property.K, or otherwise property.b(definitions).
                    NameValueProperty sourceItem = sourceValues.GetValues().FirstOrDefault(candidate => NameComparer.a(candidate.GetPropertyName(), item.GetPropertyName()));
                    string expected;
                    if (sourceItem != null)
                    {
                        expected = property.K(sourceItem.PropertyValue);
                    }
                    else
                    {
                        expected = property.b(definitions);
                    }

                    // The own value replaces the node's value only when the node still holds the
                    // expected value. For example, with source 5, node 5 and own 7, the node
                    // becomes 7, but a node already at 6 stays at 6.
                    if (NameComparer.a(property.HXJ, expected))
                    {
                        property.HXJ = property.K(item.PropertyValue);
                    }
                }
            }
        }

        public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
        {
            // Below 80, the short names NodeClass, InputLogicType, Station, Node and Container map
            // straight to the five properties, whose definitions are named NodeClassName,
            // InputLocationType, StationName, NodeName and ContainerName.
            if (context.L() < 80)
            {
                if (NameComparer.a(name, "NodeClass"))
                    return GetNodeClassProperty();
                if (NameComparer.a(name, "InputLogicType"))
                    return GetInputLogicTypeProperty();
                if (NameComparer.a(name, "Station"))
                    return GetStationProperty();
                if (NameComparer.a(name, "Node"))
                    return GetNodeProperty();
                if (NameComparer.a(name, "Container"))
                    return GetContainerProperty();
            }
            return base.GetPropertyForLoad(name, context);
        }
    }
}
