/*
 * Changes the begin and end nodes of several links at once as one undoable step. The constructor
 * records each link's current nodes and its target nodes. Do applies the targets in order, and
 * Undo restores the recorded nodes in reverse order; each link carries its own state object
 * between calls.
 */
using App.Containers;
using App.Support2;
using Commands;
using System.Linq;

namespace App.Edits
{
    internal class MultiInstanceSwapCommand : IUndoableAction
    {
        private readonly NetworkLink[] links;

        private readonly FacilityNode[] oldBeginNodes;

        private readonly FacilityNode[] oldEndNodes;


        private readonly FacilityNode[] newBeginNodes;

        private readonly FacilityNode[] newEndNodes;

        private object[] states;

        public MultiInstanceSwapCommand(NetworkLink[] links, FacilityNode beginNode, FacilityNode endNode)
        {
            this.links = links;
            this.oldBeginNodes = ((from link in links select link.BeginNode)).ToArray<FacilityNode>();
            this.oldEndNodes = ((from link in links select link.EndNode)).ToArray<FacilityNode>();
            // A null beginNode or endNode keeps that side as it is. For links L1 A→B and L2 C→D,
            // with beginNode X and endNode null, the targets are X→B and X→D.
            this.newBeginNodes = ((beginNode == null) ? ((from link in links select link.BeginNode)).ToArray<FacilityNode>() : Enumerable.Repeat<FacilityNode>(beginNode, links.Length).ToArray<FacilityNode>());
            this.newEndNodes = ((endNode == null) ? ((from link in links select link.EndNode)).ToArray<FacilityNode>() : Enumerable.Repeat<FacilityNode>(endNode, links.Length).ToArray<FacilityNode>());
            // One slot per link, null before the first Do and replaced by what each A call
            // returns.
            this.states = new object[this.links.Length];
        }

        public void Do()
        {
            for (int i = 0; i < this.links.Length; i++)
            {
                this.states[i] = this.links[i].A(this.newBeginNodes[i], this.newEndNodes[i], this.states[i], false);
            }
        }

        public void Undo()
        {
            for (int i = this.links.Length - 1; i >= 0; i--)
            {
                this.states[i] = this.links[i].A(this.oldBeginNodes[i], this.oldEndNodes[i], this.states[i], false);
            }
        }

        public override string ToString()
        {
            // One formatted entry is appended per link, so an empty link array gives an empty
            // string.
            string text = string.Empty;
            for (int i = 0; i < this.links.Length; i++)
            {
                text += string.Format(LocalizedStrings.LinkChangedNodes(), this.links[i].InstanceName, this.oldBeginNodes[i].InstanceName, this.oldEndNodes[i].InstanceName, this.newBeginNodes[i].InstanceName, this.newEndNodes[i].InstanceName);
            }
            return text;
        }

    }
}
