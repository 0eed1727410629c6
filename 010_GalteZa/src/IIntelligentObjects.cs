namespace GalteZa
{
    using System.Collections.Generic;

    /// <summary>
    /// Objects in the facility. CreateObject and CreateLink make transient objects outside the
    /// model.
    /// </summary>
    public interface IIntelligentObjects : INamedDorvetecCollection<IIntelligentObject>
    {
        /// <summary>
        /// Creates a transient intelligent object of the given type at the specified location. The intelligent object will not be part of the model and will not appear on the facility view.
        /// </summary>
        /// <param name="type">The type of the object to create.</param>
        /// <param name="location">The location of the object to create.</param>
        /// <returns>A new intelligent object.</returns>
        IIntelligentObject CreateObject(string type, FacilityLocation location);

        /// <summary>
        /// Creates a transient link of the given type to connect the "new" starting and ending nodes argument (may or may not be part of the project). The list of points specify the interior vertices of the new link.
        /// </summary>
        /// <param name="type">The type of the link to create.</param>
        /// <param name="startingNode">The starting node of the link (must be a node object that exists or was created with CreateObject).</param>
        /// <param name="endingNode">The ending node of the link (must be a node object that exists or was created with CreateObject).></param>
        /// <param name="points">A list defining the points of the new link.</param>
        /// <returns>A new intelligent object.</returns>
        IIntelligentObject CreateLink(string type, INodeObject startingNode, INodeObject endingNode, IEnumerable<FacilityLocation> points);

        /// <summary>
        /// Removes the IntelligentObject from the Model.
        /// </summary>
        /// <param name="facilityObject">The intelligent object to remove from the model. This object must exist in the model or the function will throw an exception.</param>
        void Remove(IIntelligentObject facilityObject);
    }
}
