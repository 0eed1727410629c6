namespace GalteZa
{
    using System.Collections.Generic;

    /// <summary>
    /// Runtime data shared by all intelligent objects: location, size, containment and contents.
    /// </summary>
    public interface IIntelligentObjectRuntimeData : IElementData
    {
        /// <summary>
        /// The current location of the intelligent object.
        /// </summary>
        GalteZa.FacilityLocation Location { get; set; }

        /// <summary>
        /// The parent object that the intelligent object is embedded in (ie: a table within a workstation).
        /// </summary>
        IIntelligentObjectRuntimeData CurrentFacility { get; }

        /// <summary>
        /// The size of the intelligent object.
        /// </summary>
        GalteZa.FacilitySize Size { get; }

        /// <summary>
        /// The top level object that contains all embedded intelligent objects (ie: my server is embedded inside my workstation. Global would be the workstation).
        /// </summary>
        INetworkRuntimeData Global { get; }

        /// <summary>
        /// A collection of the entities currently on a link.
        /// </summary>
        IEnumerable<IEntityRuntimeData> EntitiesOnLinks { get; }

        /// <summary>
        /// An collection of the agents currently moving around the intelligent object.
        /// </summary>
        IEnumerable<IAgentRuntimeData> AgentsInFreespace { get; }
    }
}
