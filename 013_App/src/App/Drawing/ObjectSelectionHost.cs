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

		/// <summary>
		/// What the symbol's list shows as its object type: the number of graphics the symbol is
		/// made of, as a texture shows its file size.
		/// </summary>
		public string n()
		{
			return $"{l().Count} objects";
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
