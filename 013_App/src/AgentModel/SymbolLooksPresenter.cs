using System;
using System.Collections.Generic;
using System.Drawing;
using AgentPopulations;
using App.Adapters;
using App.Drawing;
using Commands;
using Displays;
using Editing;
using Presentation;
using App.Support2;

namespace AgentModel
{
	/// <summary>
	/// Presents the looks of a symbol and lets them be added, removed and painted.
	/// </summary>
	internal class SymbolLooksPresenter : DrawingViewBase
	{
		private readonly SymbolEditorHost _host;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="host">Host of the edited symbol.</param>
		public SymbolLooksPresenter(SymbolEditorHost host) : base(host)
		{
			_host = host;
		}

		/// <summary>
		/// Add a new look to the symbol.
		/// </summary>
		internal void ToggleLayerLock()
		{
			if (_host.GetModel() != null)
			{
				// The command manager runs Do, which adds the look and selects it.
				GetEditorContext().GetProjectContext().CommandManager.Execute(new AddSymbolLookCommand(_host));
			}
		}

		/// <summary>
		/// Remove the current look from the symbol.
		/// </summary>
		internal void MoveAllObjectsToLayer()
		{
			if (_host != null && _host.GetSymbolLook() != null)
			{
				// The current look is captured now, so the command removes that specific look even
				// if the selection changes later.
				GetEditorContext().GetProjectContext().CommandManager.Execute(new RemoveSymbolLookCommand(_host, _host.GetSymbolLook()));
			}
		}

		/// <summary>
		/// Indicates whether a look is selected.
		/// </summary>
		public bool ResetDefaults()
		{
			return _host != null && _host.GetSymbolLook() != null;
		}

		/// <summary>
		/// Indicates whether a look is selected.
		/// </summary>
		public bool GetLicenseInfo()
		{
			return _host != null && _host.GetSymbolLook() != null;
		}

		/// <summary>
		/// Indicates whether the symbol has looks.
		/// </summary>
		public bool CanCopySelection()
		{
			return _host.GetModel() != null && _host.GetModel().HasLooks();
		}

		/// <summary>
		/// Enumerates the default look followed by each symbol look, with name and thumbnail.
		/// </summary>
		/// <param name="source">Provider used for rendering.</param>
		/// <param name="width">Thumbnail width.</param>
		/// <param name="height">Thumbnail height.</param>
		public IEnumerable<Tuple<SymbolLook, string, Image>> GetLookThumbnails(IHostProvider source, int width, int height)
		{
			// The first entry is always the default look, with a null look and the symbol's own
			// thumbnail.
			yield return Tuple.Create<SymbolLook, string, Image>(null, LocalizedStrings.NoSelectedSymbolLookTitle(), _host.GetModel() != null ? _host.GetModel().GetOrCreateThumbnail(source, width, height) : null);

			if (_host.GetModel() != null)
			{
				foreach (SymbolLook look in _host.GetModel().GetLooks())
				{
					yield return Tuple.Create<SymbolLook, string, Image>(look, look.GetName(), look.GetImage(source, width, height));
				}
			}
		}

		/// <summary>
		/// Select a look of the symbol.
		/// </summary>
		/// <param name="look">Look to select.</param>
		internal void GetThumbnails(SymbolLook look)
		{
			if (_host != null)
			{
				_host.SetSymbolLook(look);
			}
		}

		/// <summary>
		/// Gets the thumbnail of the current look, or of the symbol if none is selected.
		/// </summary>
		internal Image GetThumbnail(IHostProvider source, int width, int height)
		{
			if (_host != null)
			{
				if (_host.GetSymbolLook() != null)
				{
					return _host.GetSymbolLook().GetImage(source, width, height);
				}
				return _host.GetModel() != null ? _host.GetModel().GetOrCreateThumbnail(source, width, height) : null;
			}
			return null;
		}

		/// <summary>
		/// Gets the name of the current look.
		/// </summary>
		public string CanCutSelection()
		{
			if (_host.GetModel() != null)
			{
				if (_host.GetSymbolLook() != null)
				{
					return _host.GetSymbolLook().GetName();
				}
				return LocalizedStrings.NoSelectedSymbolLookTitle();
			}
			return string.Empty;
		}

		/// <summary>
		/// Apply a material to the current look through an undoable command.
		/// </summary>
		protected override bool NotifyApplyMaterial(IMaterialSetter setter, SurfaceAddress address)
		{
			if (_host != null && _host.GetSymbolLook() != null)
			{
				GetEditorContext().GetProjectContext().CommandManager.Execute(new ApplyMaterialCommand(_host.GetSymbolLook(), address, _host));
			}
			// Returning false leaves default material handling off. The change goes through the
			// command only when a look is selected.
			return false;
		}

		/// <summary>
		/// Undoable addition of a symbol look.
		/// </summary>
		private class AddSymbolLookCommand : IUndoableAction
		{
			private readonly SymbolEditorHost _host;
			private SymbolLook _previousLook;
			private SymbolLook _addedLook;
			private int _index;

			public AddSymbolLookCommand(SymbolEditorHost host)
			{
				_host = host;
			}

			public void Do()
			{
				// The selection is captured on every Do, so a redo restores whatever was selected
				// at that moment.
				_previousLook = _host.GetSymbolLook();
				// The first Do creates the look. Later redos reinsert the same instance at the
				// index saved by Undo, so references to it stay valid.
				if (_addedLook == null)
				{
					_addedLook = _host.GetModel().AddLook();
				}
				else
				{
					_host.GetModel().InsertLook(_index, _addedLook);
				}
				_host.SetSymbolLook(_addedLook);
			}

			public void Undo()
			{
				// The index must be read before the look is removed.
				_index = _host.GetModel().IndexOfLook(_addedLook);
				_host.GetModel().RemoveLook(_addedLook);
				_host.SetSymbolLook(_previousLook);
			}

			public override string ToString()
			{
				return string.Format("Add symbol look '{0}'", _addedLook.GetName());
			}
		}

		/// <summary>
		/// Undoable removal of a symbol look.
		/// </summary>
		private class RemoveSymbolLookCommand : IUndoableAction
		{
			private readonly SymbolEditorHost _host;
			private readonly SymbolLook _look;
			private readonly int _index;
			private readonly SymbolLook _previousLook;

			public RemoveSymbolLookCommand(SymbolEditorHost host, SymbolLook look)
			{
				_host = host;
				_look = look;
				// The index and selection are taken at construction time, before Do removes the
				// look, so Undo can restore both.
				_index = _host.GetModel().IndexOfLook(_look);
				_previousLook = _host.GetSymbolLook();
			}

			public void Do()
			{
				// The selection is cleared only when the removed look was the current one.
				bool wasCurrent = ReferenceEquals(_look, _host.GetSymbolLook());
				_host.GetModel().RemoveLook(_look);
				if (wasCurrent)
				{
					_host.SetSymbolLook(null);
				}
			}

			public void Undo()
			{
				_host.GetModel().InsertLook(_index, _look);
				_host.SetSymbolLook(_previousLook);
			}

			public override string ToString()
			{
				return string.Format("Remove symbol look '{0}'", _look.GetName());
			}
		}

		/// <summary>
		/// Undoable application of a material to a look.
		/// </summary>
		private class ApplyMaterialCommand : IUndoableAction
		{
			private readonly SymbolLook _look;
			private readonly SurfaceAddress _address;
			private readonly SymbolEditorHost _host;
			private MaterialBase _previousMaterial;

			public ApplyMaterialCommand(SymbolLook look, SurfaceAddress address, SymbolEditorHost host)
			{
				_look = look;
				_address = address;
				_host = host;
			}

			public void Do()
			{
				// SetMaterial returns the material it replaced, which Undo puts back.
				_previousMaterial = _look.SetMaterial(_address);
				if (_host != null && _host.GetEditor() != null)
				{
					// The editor is told about an appearance change so the view redraws.
					_host.NotifyChanged((IDisplayContainer)_host.GetEditor(), ChangeKind.ObjectChangeKind.Appearance, true);
				}
			}

			public void Undo()
			{
				// The address is copied into a local first, so the stored _address keeps the
				// decorator that was applied. Redo then reapplies the new material.
				SurfaceAddress address = _address;
				address.Decorator = _previousMaterial;
				_look.SetMaterial(address);
				if (_host != null && _host.GetEditor() != null)
				{
					_host.NotifyChanged((IDisplayContainer)_host.GetEditor(), ChangeKind.ObjectChangeKind.Appearance, true);
				}
			}

			public override string ToString()
			{
				return "Apply Material";
			}
		}
	}
}
