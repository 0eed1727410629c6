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
    internal class AttachedObjectType : Element
    {
        private readonly FacilityModel definition;

        public AttachedObjectType(FacilityModel definition, string name, ElementScope scope)
            : base(definition, name, scope)
        {
            this.definition = definition;
        }

        /// <summary>The object definition this is an instance of.</summary>
        public FacilityModel Definition => definition;

        /// <summary>Whether the object is seen only in its own model (Private) or also where the model is used (Public).</summary>
        public ElementScope Scope
        {
            get => GetScope();
            set => SetScope(value);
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
            ObjectRunSpace added = (ObjectRunSpace)CreateElementRunSpace(parentObjectRunSpace, parentObjectRunSpace.GetRunSpaceContext());
            if (parentObjectRunSpace.ChildRunSpaces != null)
            {
                parentObjectRunSpace.ChildRunSpaces = InsertItem(parentObjectRunSpace.ChildRunSpaces, added, RunSpaceIndex);
            }
            else
            {
                parentObjectRunSpace.ChildRunSpaces = new[] { added };
            }
            added.Initialize(doPositioning: true, calledDuringRuntimeAdded: true);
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

        /// <summary>Writes the attributes a kind of object saves on its element; the base saves none of its own.</summary>
        protected virtual void WriteAttributesToXml(XmlWriter writer, XmlWriteContext context)
        {
        }

        /// <summary>Writes the child elements a kind of object saves: the base writes what the kind of save keeps beside the object.</summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, XmlWriteContext context)
        {
            context.WriteAdditionalInformationFor(writer, this);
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
