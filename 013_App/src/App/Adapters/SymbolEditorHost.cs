/*
 * Holds one symbol definition, a static symbol built for it at the origin, and the symbol look to
 * show on it. Initialize must run before SetSymbolLook for the look to reach the editor. Selected
 * objects can't be moved, resized or deleted, and there is no default selected object.
 */
using ChangeKind = AgentPopulations.ChangeKind;
using AldaLix;

using AgentPopulations;
using AgentStatistics;
using App.Drawing;
using Presentation;
using PropertyGrid;

namespace App.Adapters
{
	/// <summary>
	/// Hosts a single static symbol instance used to render a symbol look.
	/// </summary>
	internal class SymbolEditorHost : ChangeKind
	{
		private SymbolDefinition symbol;
		private IStaticSymbol editor;
		private SymbolLook symbolLook;

		public SymbolEditorHost(ModelContext context)
			: base(null, context)
		{
		}

		public IStaticSymbol GetEditor()
		{
			return editor;
		}

		public void Initialize(SymbolDefinition symbol)
		{
			this.symbol = symbol;
			// Calling Initialize again replaces the editor. The stored look is not passed to the
			// new editor, so SetSymbolLook must be called again.
			editor = this.A<IStaticSymbol>(new IStaticSymbol(Vector3.ZERO, this.symbol, this, base.C()), false);
		}

		public SymbolDefinition GetModel()
		{
			return symbol;
		}

		protected override IGridObject DefaultSelectedObject
		{
			get
			{
				return null;
			}
		}

		public override bool SelectedObjectsCanBeMoved
		{
			get
			{
				return false;
			}
		}

		public override bool SelectedObjectsCanBeResized
		{
			get
			{
				return false;
			}
		}

		public override bool SelectedObjectsCanBeDeleted
		{
			get
			{
				return false;
			}
		}

		public SymbolLook GetSymbolLook()
		{
			return symbolLook;
		}

		public void SetSymbolLook(SymbolLook look)
		{
			symbolLook = look;
			// Before Initialize the look is only stored, and Initialize does not push it into the
			// editor later.
			if (editor != null)
			{
				editor.A(symbolLook, true);
			}
		}
	}
}
