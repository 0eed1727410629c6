using App.Containers;
using Csv;

namespace App.Tables
{
    /// <summary>
    /// The rest of NodeProperty: the node the name refers to, looked up in the model.
    /// </summary>
    internal partial class NodeProperty
    {
        /// <summary>
        /// The node of the model the value names now, or null when it is empty, is the
        /// definition's text for "no node", or names no node.
        /// </summary>
        public FacilityNode bK()
        {
            if (string.IsNullOrWhiteSpace(HXJ) || NameComparer.A(HXJ, GetDefinition().NullString) || HXm == null)
                return null;
            return HXm.FindNodeByName(HXJ.Trim());
        }
    }
}
