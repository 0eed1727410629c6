namespace GalteZa
{
    /// <summary>
    /// Link between two nodes, with interior vertices and network membership.
    /// </summary>
    public interface ILinkObject : IIntelligentObject, IElementObject
    {
        /// <summary>
        /// The end nodes are read-only here; the vertices between them can be edited through
        /// InteriorVertices.
        /// </summary>
        INodeObject Begin { get; }
        INodeObject End { get; }

        /// <summary>
        /// Retrieves the collection of interior vertices of this link as facility locations.
        /// </summary>
        ILinkVertices InteriorVertices { get; }

        /// <summary>
        /// Retrieves the collection of networks to which this link belongs.
        /// </summary>
        ILinkNetworks Networks { get; }
    }
}
