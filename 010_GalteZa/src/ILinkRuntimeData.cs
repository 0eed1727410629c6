namespace GalteZa
{
    using System.Collections.Generic;

    /// <summary>
    /// Runtime data for a link: end nodes, path and width.
    /// </summary>
    public interface ILinkRuntimeData : IIntelligentObjectRuntimeData, IElementData
    {
        /// <summary>
        /// The vertess that define the path of the link in 3D space.
        /// </summary>
        IEnumerable<GalteZa.FacilityLocation> InteriorVertices { get; }

        /// <summary>
        /// The beginning node of the link.
        /// </summary>
        INodeRuntimeData Begin { get; }

        /// <summary>
        /// The ending node of the link.
        /// </summary>
        INodeRuntimeData End { get; }

        /// <summary>
        /// The width of the link.
        /// </summary>
        double Width { get; }
    }
}
