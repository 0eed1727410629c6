/*
 * Keeps a facility's external nodes as a list and exposes them through the named and mutable
 * collection interfaces. Name lookup is a linear scan of the list. Creating and destroying nodes
 * is handed to the owning FacilityModel rather than done on the list itself.
 */
namespace App.Support
{
    using App.Elements;
    using App.Facility;
    using Csv;
    using GalteZa;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class ExternalNodeCollection : List<ExternalNode>, IExternalNodes, INamedDorvetecCollection<IExternalNode>, IDorvetecCollection<IExternalNode>, IEnumerable<IExternalNode>, IEnumerable, INamedMutableDorvetecCollection<IExternalNode>, IMutableDorvetecCollection<IExternalNode>
    {
        private readonly FacilityModel facility;

        public ExternalNodeCollection(FacilityModel facility) : base(2)
        {
            this.facility = facility;
        }

        /// <summary>
        /// A null name throws ArgumentNullException, and an empty or whitespace name throws
        /// ArgumentException. Otherwise the first node whose name matches through NameComparer is
        /// returned, or null when none does.
        /// </summary>
        public IExternalNode this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException("name");
                }
                foreach (ExternalNode node in this)
                {
                    if (NameComparer.a(node.InstanceName, name))
                    {
                        return node;
                    }
                }
                return null;
            }
        }

        IExternalNode IDorvetecCollection<IExternalNode>.this[int index] => 
            this[index];

        /// <summary>
        /// A null name is allowed and sets InstanceName to null. A whitespace name, or one already
        /// used by a node, throws ArgumentException before the facility adds any node.
        /// </summary>
        public IExternalNode Create(string name)
        {
            if (string.IsNullOrWhiteSpace(name) && (name != null))
            {
                throw new ArgumentException("name");
            }
            if ((name != null) && (this[name] != null))
            {
                throw new ArgumentException("name");
            }
            ExternalNode node = this.facility.AddNode();
            node.InstanceName = name;
            return node;
        }

        public IExternalNode Create() => 
            this.facility.AddNode();

        bool IMutableDorvetecCollection<IExternalNode>.Remove(IExternalNode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Membership is read before DestroyElement runs. The result tells whether the item was
            // in this list, while destruction is requested in either case.
            bool contained = base.Contains(item as ExternalNode);
            this.facility.DestroyElement(item as ExternalNode, true);
            return contained;
        }

        IEnumerator<IExternalNode> IEnumerable<IExternalNode>.GetEnumerator() => 
            base.GetEnumerator();

        /// <summary>
        /// Removes entries from the list directly, without calling DestroyElement on the facility.
        /// </summary>
        void IMutableDorvetecCollection<IExternalNode>.RemoveRange(int index, int count)
        {
            this.RemoveRange(index, count);
        }
    }
}
