using App.Drawing;
using Commands;

namespace AgentModel
{
	/// <summary>
	/// Base of the symbol views.
	/// </summary>
	internal abstract class SymbolViewBase : ItemBase
	{
		public SymbolViewBase(ExperimentViewItem parent) : base(parent)
		{
		}

		public override ViewContainerLayout ItemType
		{
			// All symbol view items use the same layout, Option2.
			get { return ViewContainerLayout.Option2; }
		}
	}
}
