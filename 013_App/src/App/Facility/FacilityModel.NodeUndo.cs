using System.Collections.Generic;
using App.Elements;

namespace App.Facility;

internal partial class FacilityModel
{
    /// <summary>
    /// What RemoveNodeWithUndo hands back so RestoreNode can put the node back; callers keep it
    /// and return it as it is.
    /// </summary>
    public abstract class NodeUndo
    {
    }

    /// <summary>
    /// The removed node, the model it was removed from and the links that were detached with it.
    /// </summary>
    private sealed class NodeWrap : NodeUndo
    {
        private readonly FacilityModel model;
        private readonly ExternalNode node;
        private readonly List<NodeLink> links;

        public NodeWrap(FacilityModel model, ExternalNode node, List<NodeLink> links)
        {
            this.model = model;
            this.node = node;
            this.links = links;
        }

        public FacilityModel GetModel()
        {
            return model;
        }

        public ExternalNode GetNode()
        {
            return node;
        }

        public List<NodeLink> GetLinks()
        {
            return links;
        }
    }
}
