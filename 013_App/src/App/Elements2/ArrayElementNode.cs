/*
 * Leaf node for one fully indexed array element, whose text is produced by FormattedValueAt for
 * its whole index path.
 */
using App.Commands.Tables;
using App.Expressions3;
using App.Model;

namespace App.Elements2
{
  internal class ArrayElementNode : IndexedValueNode
  {
    protected override string StateStringValue => this.element.FormattedValueAt(this.context, this.indices, -1);

    public ArrayElementNode(StateRunSpace in_ElementToDisplay, uint[] in_Index, IUnitContext in_Runner) : base(in_ElementToDisplay, in_Index, in_Runner)
    {
    }
  }
}
