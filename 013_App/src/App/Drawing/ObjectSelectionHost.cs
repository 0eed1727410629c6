using AgentStatistics;
using App.Adapters;
using Displays;
using PropertyGrid;

namespace App.Drawing
{
	/// <summary>
	/// A graphics container whose default selection is a single symbol definition.
	/// </summary>
	internal class ObjectSelectionHost : GraphicsContainer
	{
		/// <summary>
		/// A container where the default selection is this stored symbol, which may be null.
		/// </summary>
		private SymbolDefinition selectedObject;

		public ObjectSelectionHost(ModelContext context)
			: base(null, context)
		{
		}

		public void SetSelectedObject(SymbolDefinition value)
		{
			selectedObject = value;
		}

		public SymbolDefinition GetSelectedObject()
		{
			return selectedObject;
		}

		protected override IGridObject DefaultSelectedObject
		{
			get
			{
				return selectedObject;
			}
		}
	}
}
