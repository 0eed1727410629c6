using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AddInContexts;
using App.Adapters;
using App.Commands;
using App.Drawing;
using App.Memory;
using App.Model2;
using Commands;
using Displays;
using Editing;
using Parsing;
using Presentation;
using Dorvetec;
using App.Support2;
using FragmentSerializer = Presentation.FragmentSerializer;

namespace App.ViewStates
{
	/// <summary>
	/// Responsible for setting up Symbols View items.
	/// </summary>
	internal class SymbolListView : ListViewBase<IItemDescriptor>
	{
		#region Fields
		/// <summary>
		/// The binding list is kept in step with the model's symbol store by SymbolBindingList.
		/// </summary>
		public readonly System.ComponentModel.BindingList<SymbolDefinition> ListItems;
		private readonly FreeSpaceSteeringModel _model;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor taking in information to set up symbols.
		/// </summary>
		public SymbolListView(ProjectController controller, FreeSpaceSteeringModel model)
			: base(controller)
        {
			_model = model;
			// This is built once per view and subscribes to the store for the life of the view.
			ListItems = new SymbolBindingList(_model);
		}
		#endregion

		#region View Members
		/// <summary>
		/// Gets the items shown in the list view.
		/// </summary>
		protected override System.ComponentModel.IBindingList ListViewItemsCore
		{
			get { return ListItems; }
		}

		/// <summary>
		/// Gets the extra fields shown for each item.
		/// </summary>
		public override List<string> AdditionalFieldNames
		{
			// These names must match property names on IItemDescriptor, such as ObjectType and
			// Description.
			get { return new List<string>() { "ObjectType", "Description" }; }
		}

		/// <summary>
		/// Gets the view description.
		/// </summary>
		public override string Description
		{
			get { return LocalizedStrings.SymbolsViewDescription(); }
		}

		/// <summary>
		/// Gets the element name used when persisting the view state.
		/// </summary>
		protected override string XmlViewStateElementName
		{
			// This element name is used when the view state is stored as XML.
			get { return "Symbols"; }
		}
		#endregion

		#region Symbol Methods
		/// <summary>
		/// Indicates whether a symbol is selected.
		/// </summary>
		public bool CanCut()
		{
			return SelectedObject() != null;
		}

		/// <summary>
		/// Put the selected symbol onto the clipboard and remove it from the model.
		/// </summary>
		/// <param name="dataObject">Clipboard data to write to.</param>
		public void CopySymbols(ISessionProvider dataObject)
		{
			// RemoveSymbol runs only after the symbol's XML has been written to the clipboard, so
			// the removal does not lose the data.
			CopyToClipboard(dataObject, RemoveSymbol);
		}

		/// <summary>
		/// Indicates whether a symbol is selected.
		/// </summary>
		public bool CanCopy()
		{
			return SelectedObject() != null;
		}

		/// <summary>
		/// Put the selected symbol onto the clipboard.
		/// </summary>
		/// <param name="dataObject">Clipboard data to write to.</param>
		public void CutSymbols(ISessionProvider dataObject)
		{
			// With no follow-up action the model is left unchanged.
			CopyToClipboard(dataObject, null);
		}

		/// <summary>
		/// Write the selected symbol onto the clipboard.
		/// </summary>
		/// <param name="dataObject">Clipboard data to write to.</param>
		/// <param name="afterCopy">Optional action run on the written symbol.</param>
		private void CopyToClipboard(ISessionProvider dataObject, Action<SymbolDefinition> afterCopy)
		{
			// Get selected symbol.
			if (SelectedObject() == null)
                return;

			// Selected items that are not SymbolDefinition are ignored.
			if (SelectedObject().Item is SymbolDefinition symbol)
			{
				using StringWriter stream = new StringWriter();
                // The writer is closed before stream.ToString() is read, so all buffered output is
                // flushed into the string.
                using (XmlWriter writer = XmlWriter.Create(stream, XmlSettings.FragmentWriterSettings))
                {
                    FragmentSerializer.WriteFragment(symbol, writer);
                }

                // The session is disposed before any follow-up action runs.
                using (var session = dataObject.GetSession())
                {
                    session.SetString(stream.ToString());
                }

                // The follow-up action runs only after the clipboard has been written
                // successfully.
                afterCopy?.Invoke(symbol);
			}
		}

        /// <summary>
        /// Paste symbol from clipboard.
        /// </summary>
        /// <param name="dataObject">Clipboard data holding potential object to paste.</param>
		public void PasteSymbols(ISessionProvider dataObject)
		{
			string xml;
			using (var session = dataObject.GetSession())
			{
				// A null string means there is nothing to paste, and the method then does nothing.
				xml = session.GetString();
			}

			if (xml != null)
			{
				try
				{
					// The target is the project's active model, which can differ from the model
					// this view was built with.
					var model = GetController().GetProjectContext().GetActiveModel();
					ModelReader reader = ModelReader.Create(model);

					((LoadContext)reader).SetPersistenceContext(LoadContext.ExperimentFormat.Serializing);
					// The callback runs for each symbol read from the fragment.
					FragmentSerializer.ReadFragment(xml, reader, symbol => OnPasted(model, symbol));
				}
				catch (Exception ex)
				{
					// A failed paste is traced and swallowed, so the user gets no error and no
					// partial undo entry from this method.
					System.Diagnostics.Trace.TraceError("Exception pasting into symbols view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Remove a symbol through an undoable command.
		/// </summary>
		/// <param name="symbol">Symbol to remove.</param>
		private void RemoveSymbol(SymbolDefinition symbol)
		{
			// The command manager calls Do, so the removal is recorded on the undo stack.
			GetController().GetProjectContext().CommandManager.Execute(new RemoveSymbolCommand(_model, symbol));
		}

		/// <summary>
		/// Add pasted symbol to symbol collection.
		/// </summary>
		/// <param name="model">Model receiving the symbol.</param>
		/// <param name="symbol">New symbol to add.</param>
		private void OnPasted(FreeSpaceSteeringModel model, SymbolDefinition symbol)
		{
			// Add may return a different instance, or null. A null result means nothing was added
			// and no command is recorded.
			symbol = model.ExtensionStore.Add(symbol, SymbolList.InsertOrigin.Created);
			if (symbol != null)
			{
				// The symbol is already in the store at this point. AddSymbolCommand.Do is
				// expected to run only after an Undo has set the location.
				GetController().GetProjectContext().CommandManager.Execute(new AddSymbolCommand(model, symbol), null, null);
			}
		}

		#endregion

		#region Symbol commands
		/// <summary>
		/// Undoable removal of a symbol.
		/// </summary>
		internal class RemoveSymbolCommand : IUndoableAction
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="model">Model holding the symbol.</param>
			/// <param name="symbol">Symbol to remove.</param>
			internal RemoveSymbolCommand(FreeSpaceSteeringModel model, SymbolDefinition symbol)
			{
				this.model = model;
				this.symbol = symbol;
			}

			/// <summary>
			/// Execute the removal.
			/// </summary>
			public void Do()
			{
				// The returned location is kept so that Undo can put the symbol back at the same
				// place.
				this.location = this.model.ExtensionStore.Remove(this.symbol);
			}

			/// <summary>
			/// Undo the removal.
			/// </summary>
			public void Undo()
			{
				// This needs Do to have run first; location is unset until then.
				this.model.ExtensionStore.Restore(this.location);
			}

			/// <summary>
			/// Model holding the symbol.
			/// </summary>
			private FreeSpaceSteeringModel model = null;

			/// <summary>
			/// Symbol that is removed.
			/// </summary>
			private SymbolDefinition symbol = null;

			/// <summary>
			/// Former location of the symbol (used for restoring).
			/// </summary>
			private ItemLocation<SymbolDefinition> location;

			/// <summary>
			/// Gets the text to display in the command manager.
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return LocalizedStrings.RemoveSymbol();
			}
		}

		/// <summary>
		/// Undoable addition of a symbol.
		/// </summary>
		private class AddSymbolCommand : IUndoableAction
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="model">Model holding the symbol.</param>
			/// <param name="symbol">Symbol that was added.</param>
			internal AddSymbolCommand(FreeSpaceSteeringModel model, SymbolDefinition symbol)
			{
				this.model = model;
				this.symbol = symbol;
			}

			/// <summary>
			/// Restore the added symbol.
			/// </summary>
			public void Do()
			{
				// On the first Execute, location is still unset because the symbol was added
				// before this command was created.
				this.model.ExtensionStore.Restore(this.location);
			}

			/// <summary>
			/// Undo the addition.
			/// </summary>
			public void Undo()
			{
				// Removing the symbol captures its location, so a redo restores it to the same
				// slot.
				this.location = this.model.ExtensionStore.Remove(this.symbol);
			}

			/// <summary>
			/// Model holding the symbol.
			/// </summary>
			private FreeSpaceSteeringModel model = null;

			/// <summary>
			/// Symbol that was added.
			/// </summary>
			private SymbolDefinition symbol;

			/// <summary>
			/// Location of the symbol (for restoring).
			/// </summary>
			private ItemLocation<SymbolDefinition> location;

			/// <summary>
			/// Gets the text to display in the command manager.
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return LocalizedStrings.AddSymbol();
			}
		}

		#endregion
	}

	/// <summary>
	/// Thin binding list wrapper around model symbols.
	/// </summary>
	internal class SymbolBindingList : System.ComponentModel.BindingList<SymbolDefinition>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public SymbolBindingList(FreeSpaceSteeringModel model)
		{
			// The list mirrors this store through its Inserted, Moved and Removed events.
			this.modelBinding = model.ExtensionStore;

			this.modelBinding.Inserted += new EventHandler<IndexValueEventArgs<SymbolDefinition>>( OnInsert );
			this.modelBinding.Moved += new EventHandler<IndexedValueEventArgs<SymbolDefinition>>( OnMove );
			this.modelBinding.Removed += new EventHandler<ValueEventArgs<SymbolDefinition>>( OnRemove );

			// The current contents are copied in store order, after the handlers are attached.
			for (int i = 0; i < this.modelBinding.Number; i++)
			{
				base.Add(this.modelBinding.GetAt(i));
			}
		}

		private void OnInsert( object sender, IndexValueEventArgs<SymbolDefinition> e )
		{
			// An index of -1 means the symbol is appended at the end.
			if (e.GetIndex() == -1)
			{
				base.Add(e.GetValue());
			}
			else
			{
				base.Insert(e.GetIndex(), e.GetValue());
			}
		}

		private void OnMove( object sender, IndexedValueEventArgs<SymbolDefinition> e )
		{
			// A move is done as remove then insert, so the index refers to the list after the
			// removal.
			base.Remove(e.GetValue());
			base.Insert(e.GetIndex(), e.GetValue());
		}

		private void OnRemove( object sender, ValueEventArgs<SymbolDefinition> e )
		{
			base.Remove(e.GetValue());
		}

		private SymbolList modelBinding;
	}
}
