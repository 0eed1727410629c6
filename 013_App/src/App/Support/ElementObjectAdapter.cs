using System;
using System.Collections;
using System.Collections.Generic;
using AgentModel;
using App.Memory;
using App.Containers;
using Csv;
using Parsing;
using GalteZa;

namespace App.Support
{
    /// <summary>
    /// Presents a BreakpointElement through the object interfaces and as a named collection of its
    /// attached nodes. Location, size, yaw, name and properties pass straight through to the
    /// element. Nodes returns the adapter itself, so count, indexing, name lookup and enumeration
    /// all read element.AssociatedNodes live.
    /// </summary>
    internal class ElementObjectAdapter : IFixedObject, IIntelligentObject, IElementObject, IPropertyObject, INodeObjects,
        INamedDorvetecCollection<INodeObject>, IDorvetecCollection<INodeObject>, IEnumerable<INodeObject>, IEnumerable
    {
        private BreakpointElement element;

        public ElementObjectAdapter(BreakpointElement element)
        {
            this.element = element;
        }

        public BreakpointElement GetElement()
        {
            return element;
        }

        public INodeObjects Nodes
        {
            get { return this; }
        }

        public FacilityLocation Location
        {
            get { return element.Location; }
            set { element.Location = value; }
        }

        public FacilitySize Size
        {
            get { return element.Size; }
            set { element.Size = value; }
        }

        public double Yaw
        {
            get { return element.Yaw; }
            // Yaw is written through SetYaw, while Location and Size use the element's property
            // setters.
            set { element.SetYaw(value); }
        }

        public string TypeName
        {
            get { return element.TypeName; }
        }

        public string ObjectName
        {
            get { return element.ObjectName; }
            set { element.ObjectName = value; }
        }

        public IProperties Properties
        {
            get { return element.propertyGroup; }
        }

        INodeObject INamedDorvetecCollection<INodeObject>.this[string name]
        {
            get
            {
                // A null name throws ArgumentNullException and an empty name throws
                // ArgumentException; otherwise the first node matched by NameComparer is returned,
                // or null when none matches.
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                return element.AssociatedNodes.Find(node => NameComparer.AreEqual(node.Name, name));
            }
        }

        public int Count
        {
            get { return element.AssociatedNodes.Count; }
        }

        public INodeObject this[int index]
        {
            // An index outside the list throws ArgumentOutOfRangeException from the list indexer.
            get { return element.AssociatedNodes[index]; }
        }

        public IEnumerator<INodeObject> GetEnumerator()
        {
            // Both enumerators cast each FacilityNode to INodeObject while walking the element's
            // current node list.
            return new CastEnumerator<FacilityNode, INodeObject>(element.AssociatedNodes);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new CastEnumerator<FacilityNode, INodeObject>(element.AssociatedNodes);
        }
    }
}
