/*
 * Shows each look preview from a look collection as a browsable list item, and turns picking an
 * item into a command value that carries the look's index. SetView must be called first. It keeps
 * the host and fills it with one item per look. SelectObject then sends the chosen item's index to
 * the project controller under the command given at construction. Editing and removal do nothing.
 */
using System;
using AgentPopulations;
using App.ModelHelper;
using App.ResourceLogs;
using Commands;
using Dorvetec.Subdermal;

namespace App.Adapters {
	internal class GaugeLookList : IObjectListView {
		private ILookCollection looks;
		private ProjectController controller;
		private DorvetecCommand command;
		private IObjectHost host;

		public GaugeLookList(ProjectController projectController, ILookCollection lookCollection, DorvetecCommand selectCommand) {
			controller = projectController;
			looks = lookCollection;
			command = selectCommand;
		}

		/// <summary>
		/// Uses host, so it only works after SetView has stored one.
		/// </summary>
		private void AddLook(ILookPreview look) => host.AddObject(new GaugeLookItem(look));

		public string ListName => "Gauge Looks";

		public void SetView(IObjectHost view) {
			host = view;
			foreach (ILookPreview look in looks.Looks) {
				AddLook(look);
			}
		}

		public void SelectObject(IBrowsableObject item) {
			// Objects that are not this list's own look items are ignored.
			if (item is GaugeLookItem lookItem) {
				controller.SetCommandValue(command, lookItem.GetLookIndex());
			}
		}

		public void EditObject(IBrowsableObject item) { }
		public void RemoveObject(IBrowsableObject item) { }
		private class GaugeLookItem : IBrowsableObject {
			private ILookPreview look;

			public GaugeLookItem(ILookPreview preview) {
				look = preview;
			}
			public string GetLookIndex() => look.LookIndex;
			/// <summary>
			/// A look whose index is "3" is shown as "Style 3", and selecting it sends just "3".
			/// </summary>
			public string Name => $"Style {look.LookIndex}";
			public string Description => null;
			public string Category => "Looks";
			public NamedArguments[] Tags => null;
			/// <summary>
			/// The requested width and height are ignored, so the preview image is returned at
			/// whatever size it has.
			/// </summary>
			public System.Drawing.Image GetThumbnail(IHostProvider provider, int width, int height) => look.PreviewImage;
			public Guid UniqueID => Guid.Empty;
			public bool IsEditable => false;
			public global::PropertyGrid.IGridObject PropertyGridObject => null;
		}
	}
}
