/*
 * Defines the content items that place a symbol's design view and looks view in view containers,
 * plus the symbol editor the design view uses. SymbolEditingContent wraps the symbol in a
 * SymbolEditor tied to the controller. SymbolLooksContent builds a SymbolEditorHost for the symbol
 * and wraps it in a SymbolLooksPresenter. Each item hands its model to the view factory when its
 * view is created and also exposes that model as its selection provider. SymbolEditor refuses
 * symbols and decorators that reference the symbol being edited, then defers to the base checks.
 */
using AgentModel;
using AgentPopulations;
using App.Adapters;
using App.Drawing;
using App.ListViews;
using App.ResourceLogs;
using App.Views2;
using Commands;
using Displays;
using Editing;
using App.Support2;

namespace App.Containers
{
	/// <summary>
	/// Base of the symbol content items.
	/// </summary>
	internal abstract class SymbolContentBase : ExperimentViewItem
	{
		public SymbolContentBase(ExperimentViewItem parent) : base(parent)
		{
		}

		public override ViewContainerLayout ItemType
		{
			get { return ViewContainerLayout.Option2; }
		}
	}

	/// <summary>
	/// Content item for designing a symbol.
	/// </summary>
	internal class SymbolEditingContent : SymbolViewBase
	{
		private SymbolEditor _editor;

		/// <summary>
		/// The editor is built over the symbol's graph, and that same graph is cast to ChangeKind
		/// so it can take the controller's options link.
		/// </summary>
		public SymbolEditingContent(SymbolViewHost host, ProjectController controller, SymbolDefinition symbol) : base(host)
		{
			_editor = new SymbolEditor(symbol);
			_editor.SetEditorContext(controller);
			((ChangeKind)symbol.GetGraph()).SetOptionsLink(controller.GetOptionsLink());
		}

		/// <summary>
		/// Returns the single editor created in the constructor, so the view and any caller holding
		/// this result share one instance.
		/// </summary>
		public SymbolEditor Model()
		{
			return _editor;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateSymbolEditingView(_editor);
		}

		protected override string ViewTitleFormat
		{
			get { return LocalizedStrings.SymbolDesignViewTitle(); }
		}

		public override ViewContainerLayout ItemType
		{
			get { return ViewContainerLayout.Option2; }
		}

		/// <summary>
		/// The design, looks and host items report view types 1, 2 and 3.
		/// </summary>
		public override int ViewType
		{
			get { return 1; }
		}

		public override ISelectionProvider ViewUI
		{
			get { return _editor; }
		}
	}

	/// <summary>
	/// Content item for the looks of a symbol.
	/// </summary>
	internal class SymbolLooksContent : SymbolViewBase
	{
		private SymbolLooksPresenter _presenter;

		public SymbolLooksContent(SymbolViewHost host, ProjectController controller, SymbolDefinition symbol) : base(host)
		{
			// The looks presenter gets its own host built from the controller's services, so it
			// does not share the design item's SymbolEditor.
			SymbolEditorHost editorHost = new SymbolEditorHost(controller.GetServices());
			editorHost.Initialize(symbol);
			_presenter = new SymbolLooksPresenter(editorHost);
			_presenter.SetEditorContext(controller);
		}

		public SymbolLooksPresenter Model()
		{
			return _presenter;
		}

		protected override object CreateViewUsing(IViewFactory factory)
		{
			return factory.CreateSymbolLooksView(_presenter);
		}

		protected override string ViewTitleFormat
		{
			get { return LocalizedStrings.SymbolLookViewTitle(); }
		}

		public override ViewContainerLayout ItemType
		{
			get { return ViewContainerLayout.Option2; }
		}

		public override int ViewType
		{
			get { return 2; }
		}

		public override ISelectionProvider ViewUI
		{
			get { return _presenter; }
		}
	}

	/// <summary>
	/// Editor for a single symbol that prevents a symbol from containing itself.
	/// </summary>
	internal class SymbolEditor : AgentModel.SymbolEditor, IObjectHolder<SymbolDefinition>
	{
		private SymbolDefinition _symbol;

		public ObjectSelectionHost ToggleLayerLock()
		{
			return (ObjectSelectionHost)(object)Project;
		}

		public SymbolEditor(SymbolDefinition symbol) : base(symbol.GetGraph())
		{
			_symbol = symbol;
		}

		public SymbolDefinition MoveAllObjectsToLayer()
		{
			return _symbol;
		}

		/// <summary>
		/// A decorator that references the edited symbol is rejected, so a symbol cannot end up
		/// containing itself through a decorator. A null decorator skips this check.
		/// </summary>
		protected override bool CanApplyDecoratorInThisContent(PathDecorator decorator)
		{
			if (decorator != null && decorator.ReferencesSymbol(MoveAllObjectsToLayer()))
			{
				return false;
			}
			return base.CanApplyDecoratorInThisContent(decorator);
		}

		/// <summary>
		/// Placement is refused the same way when the candidate references the edited symbol.
		/// Otherwise the base rules decide.
		/// </summary>
		protected override bool CanPlaceSymbol(SymbolDefinition symbol)
		{
			if (symbol.ReferencesSymbol(MoveAllObjectsToLayer()))
			{
				return false;
			}
			return base.CanPlaceSymbol(symbol);
		}

		/// <summary>
		/// Gives IObjectHolder the same symbol that MoveAllObjectsToLayer returns.
		/// </summary>
		public SymbolDefinition Object
		{
			get { return MoveAllObjectsToLayer(); }
		}
	}
}
