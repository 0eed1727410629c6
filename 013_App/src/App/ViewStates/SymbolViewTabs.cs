/*
 * Builds the selector that switches between a symbol's design and looks views. One host item is
 * the parent of both content items, and both content items are created for the controller's active
 * scenario. The editor and presenter are kept in public fields for direct use. SymbolViewType
 * values convert to and from ints by plain casts.
 */
using System.Collections.Generic;
using AgentModel;
using App.Containers;
using App.ResourceLogs;
using App.Views2;
using Commands;
using Dorvetec.DorvetecEnums;

namespace App.ViewStates
{
	/// <summary>
	/// Selects between the symbol design and symbol look views.
	/// </summary>
	internal class SymbolViewTabs : EnumSelectorBase<SymbolViewType>
	{
		public readonly App.Containers.SymbolEditor editingContent;
		public readonly SymbolLooksPresenter looksContent;
		public bool isActive = true;

		public SymbolViewTabs(ProjectController controller) : base(controller)
		{
			SymbolViewHost host = new SymbolViewHost();
			// Each content item calls GetActiveScenario on its own, so both see whatever the
			// controller returns at construction time.
			SymbolEditingContent editing = new SymbolEditingContent(host, controller, controller.GetActiveScenario());
			editingContent = editing.Model();
			SymbolLooksContent looks = new SymbolLooksContent(host, controller, controller.GetActiveScenario());
			looksContent = looks.Model();
			// The list holds the host first, then the design item, then the looks item.
			views = new List<IViewDescriptor>() { host, editing, looks };
		}

		protected override int ToInt(SymbolViewType value)
		{
			return (int)value;
		}

		/// <summary>
		/// This is a plain cast with no range check, so any int becomes a SymbolViewType value even
		/// when no named member matches.
		/// </summary>
		protected override SymbolViewType ToVal(int value)
		{
			return (SymbolViewType)value;
		}

		protected override SymbolViewType NoneType
		{
			get { return SymbolViewType.None; }
		}

		protected override ViewContainerLayout ItemType
		{
			get { return ViewContainerLayout.Option2; }
		}
	}
}
