using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// Editable interior vertices; indexes are zero-based.
    /// </summary>
    public interface ILinkVertices : IMutableDorvetecCollection<FacilityLocation>
    {
        /// <summary>
        /// Sets the vertex in the collection at the specified index to the new value.
        /// </summary>
        /// <param name="index">The zero based index of the vertex to set the new value. This function will throw an exception if index is not greater than or equal to zero and less than Count.</param>
        /// <param name="vertex">The new vertex value.</param>
        void SetAt(int index, FacilityLocation vertex);

        /// <summary>
        /// Inserts the vertex into the collection at the given index. All vertices after this index will be moved down by one index.
        /// </summary>
        /// <param name="index">The zero based index of where to insert the new vertex. This function will throw an exception if index is not greater than or equal to zero and less than or equal to Count.</param>
        /// <param name="vertex">The vertex to be inserted.</param>
        void InsertAt(int index, FacilityLocation vertex);

        /// <summary>
        /// Inserts the vertices into the collection starting at the given index. All vertices after this index will be moved down by the number of inserted vertices.
        /// </summary>
        /// <param name="index">The zero based index of where to insert the new vertices. This function will throw an exception if index is not greater than or equal to zero and less than or equal to Count.</param>
        /// <param name="vertices">The vertices to be inserted.</param>
        void InsertRange(int index, IEnumerable<FacilityLocation> vertices);
    }
}
