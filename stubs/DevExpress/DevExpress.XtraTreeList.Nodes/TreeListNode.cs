// Stand-in for DevExpress XtraTreeList.Nodes: TreeListNode (a record of a tree list and its child nodes) and the
// iterator over all nodes.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        internal TreeListNode(TreeList treeList, object record, TreeListNode parent)
        {
            TreeList = treeList;
            Record = record;
            ParentNode = parent;
        }

        public TreeList TreeList { get; }
        public TreeListNode ParentNode { get; }
        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();
        public bool HasChildren => Nodes.Count > 0;
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        public int Id { get; internal set; }
        public object Tag { get; set; }
        public bool Expanded { get; set; }
        public bool Selected => TreeList.Selection.Contains(this);
        internal object Record { get; }
        internal System.Windows.Forms.TreeNode ViewNode { get; set; }

        public void Expand()
        {
            Expanded = true;
            ViewNode?.Expand();
        }

        public void Expand(bool recursive)
        {
            Expand();
            if (recursive)
                foreach (var child in Nodes)
                    child.Expand(true);
        }

        public void Collapse()
        {
            Expanded = false;
            ViewNode?.Collapse();
        }

        public object GetValue(object column) => TreeList.GetNodeCellValue(this, column as Columns.TreeListColumn);

        public string GetDisplayText(object column) => Convert.ToString(GetValue(column));
    }

    public class TreeListNodesIterator
    {
        private readonly TreeList treeList;

        internal TreeListNodesIterator(TreeList treeList)
        {
            this.treeList = treeList;
        }

        public void DoOperation(Action<TreeListNode> operation)
        {
            void Visit(IEnumerable<TreeListNode> nodes)
            {
                foreach (var node in nodes)
                {
                    operation(node);
                    Visit(node.Nodes);
                }
            }
            Visit(treeList.Nodes);
        }
    }
}
