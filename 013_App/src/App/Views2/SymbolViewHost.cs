/*
 * Root item, with no parent, for the symbol design and looks items. It supplies the symbols view
 * title, no description, view type 3 and container kind Option1.
 */
using App.Containers;
using Commands;
using Editing;
using App.Support2;

namespace App.Views2
{
	/// <summary>
	/// Top item hosting the symbol views.
	/// </summary>
	internal class SymbolViewHost : SymbolContentBase
	{
		/// <summary>
		/// Passing null as the parent makes this the top of the item tree.
		/// </summary>
		public SymbolViewHost() : base(null)
		{
		}

		protected override string ViewTitleFormat
		{
			get { return LocalizedStrings.SymbolsViewTitle(); }
		}

		protected override string ViewDescription
		{
			get { return null; }
		}

		public override int ViewType
		{
			get { return 3; }
		}

		protected override ViewContainerKind ContainerType
		{
			get { return ViewContainerKind.Option1; }
		}
	}
}
