using System;
using System.Collections.Generic;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using App.Dashboards;
using Commands;
using Dorvetec.Subdermal;

namespace App.ChartHosting
{
	/// <summary>
	/// Binds a ribbon BarEditItem, whose editor type (zoom or range track bar, spin, memo, check,
	/// combo) decides which change events reach the command.
	/// </summary>
	class BarEditItemBinding : ControlAdapter
	{
		private readonly ProjectController _owner;
		/// <summary>
		/// Set while SetValue pushes a value in, so the change events it raises are not sent back
		/// as user edits.
		/// </summary>
		private bool _updatingValue = false;
		/// <summary>
		/// The range track bar shows 5 times its native position: a native 0..100 range displays as
		/// 0..500.
		/// </summary>
		const int RangeTrackBarDisplayConversionFactor = 5;


		public BarEditItemBinding(ProjectController owner)
		{
			_owner = owner;
		}

		public override void InstanceAdded(object internalItem, CommandItem info)
		{
			var barEditItem = (BarEditItem)internalItem;

			ToolTipHelper.ApplyToolTip(barEditItem, info.GetShortDescription(), info.GetLongDescription());
			barEditItem.EditValueChanged += barEditItem_EditValueChanged;
			barEditItem.ShowingEditor += barEditItem_ShowingEditor;

			DorvetecCommand command = info.GetCommand();

			// Make sure none of the event is ever fired twice
			var edit = barEditItem.Edit as RepositoryItemZoomTrackBar;
			if (edit != null)
			{
				// Buffered firing delays EditValueChanged until the user stops dragging, so the
				// command does not get every intermediate position.
				edit.EditValueChangedFiringMode = EditValueChangedFiringMode.Buffered;
				// The lambdas capture the command for this item; they are never unsubscribed in
				// this class.
				edit.EditValueChanged += (s, a) => Controlbar_EditValueChanged(s, a, command);
			}
			var item = barEditItem.Edit as RepositoryItemSpinEdit;
			if (item != null)
			{
				item.ValueChanged += (s, a) => Controlbar_ValueChanged(s, a, command);
			}

			var memo = barEditItem.Edit as RepositoryItemMemoEdit;
			if (memo != null)
			{
				memo.EditValueChanged += (s, a) => Controlbar_MemoBoxValueChanged(s, a, command);
			}

			var rangeEditor = barEditItem.Edit as RepositoryItemRangeTrackBar;
			if (rangeEditor != null)
			{
				rangeEditor.EditValueChanged += (s, a) => Controlbar_RangeTrackBarValueChanged(s, a, command);
				rangeEditor.BeforeShowValueToolTip += (s, a) => Controlbar_RangeTrackBarTollTip(s, a, command);
			}

			base.InstanceAdded(internalItem, info);
		}

		/// <summary>
		/// The combo list is refilled from the command's value each time the editor is shown. Only
		/// a List&lt;string&gt; or string[] adds items; any other value leaves the list empty.
		/// </summary>
		private void barEditItem_ShowingEditor(object sender, ItemCancelEventArgs e)
		{
			var barEditItem = (BarEditItem)sender;
			// determine contents of Property Grid List and apply to the embedded Combo Box or Dropdown Box
			var combo = barEditItem.Edit as RepositoryItemComboBox;
			if (combo != null)
			{
				var o = GetCommand(barEditItem).EvaluateValue();
				combo.Items.Clear();
				var oList = o as System.Collections.Generic.List<string>;
				if (oList != null)
				{
					combo.Items.AddRange(oList.ToArray());
				}
				var oArray = o as string[];
				if (oArray != null)
				{
					combo.Items.AddRange(oArray);
				}

			}

			#region methods to fix 2-click problem for is checked
			// methods to fix 2-click problem when the Checkboss buttons are embedded in barEditItem
			EventHandler editorValueChangedHandler = (s, args) =>
			{
				// Writes the check state straight into the item so one click is enough, instead of
				// waiting for the editor to close.
				if (!_updatingValue)
					barEditItem.EditValue = (s as CheckEdit).Checked;
			};

			// we need to define the following after we have defined itemHiddenHandler
			ItemClickEventHandler itemHiddenHandler = null;
			// The handler removes itself and the check handler when the editor hides, so each
			// showing adds exactly one of each and they do not pile up.
			itemHiddenHandler = (s, args) =>
			{
				barEditItem.HiddenEditor -= itemHiddenHandler;
				var repositoryItemCheckEdit = barEditItem.Edit as RepositoryItemCheckEdit;
				if (repositoryItemCheckEdit != null)
				{
					repositoryItemCheckEdit.EditValueChanged -= editorValueChangedHandler;
				}
			};

			var editor = barEditItem.Edit as RepositoryItemCheckEdit;
			if (editor != null)
			{
				editor.EditValueChanged += editorValueChangedHandler;
				barEditItem.HiddenEditor += itemHiddenHandler;
			}
			#endregion
		}
		public override void Enable(object internalItem, bool enabled)
		{
			// Need try/catch because sometimes this is called during initialization (Enable=false), when control does not appear yet in ribbon.
			try
			{
				var barEditItem = (BarEditItem)internalItem;
				barEditItem.Enabled = enabled;
			}
			catch
			{
			}
		}
		public override void Visible(object internalItem, bool visible)
		{
			// Need try/catch because sometimes this is called during initialization (Availabel=false), when control does not appear yet in ribbon.
			try
			{
				var barEditItem = (BarEditItem)internalItem;
				barEditItem.Visibility = visible ? BarItemVisibility.Always : BarItemVisibility.Never;
			}
			catch
			{
			}
		}

		public override void SetValue(object internalItem, object value)
		{
			var barEditItem = (BarEditItem)internalItem;
			// We need to evaluate for equality, setting the value seems to generate too many change events
			//	However, caution is required because value of type "TrackBarRange" has no overload for the == operator
			//	so when using ==, when tagTrackBarRangeValue is not null, it always evaluates to false. Equals is valid
			if (Object.Equals(barEditItem.EditValue, value))
			{
				return;
			}
			// If this is a BarEditItem hosting a RepositoryItemRangeTrackBar, convert the converted-for-display RangeTrackBarControl back to native for storage in control commandset
			if (barEditItem.Edit is RepositoryItemRangeTrackBar)
			{
				// Value comes in display units as a Tuple and is divided back to native: (100,
				// 400) becomes TrackBarRange(20, 80). Integer division drops remainders, so 103
				// becomes 20. Any other type makes this cast throw.
				var rangevalue = (Tuple<int, int>)value;
				value = new TrackBarRange(rangevalue.Item1 / RangeTrackBarDisplayConversionFactor, rangevalue.Item2 / RangeTrackBarDisplayConversionFactor);
			}
			try
			{
				_updatingValue = true;
				barEditItem.EditValue = value;
			}
			finally
			{
				_updatingValue = false;
			}
		}

		private void Controlbar_EditValueChanged(object sender, EventArgs e, DorvetecCommand command)
		{
			if (_updatingValue)
				return;
			var zoomTrackBar = sender as ZoomTrackBarControl;
			_owner.SetCommandValue(command, zoomTrackBar.EditValue);
		}

		private void Controlbar_ValueChanged(object sender, EventArgs e, DorvetecCommand command)
		{
			var zoomSpinBox = sender as SpinEdit;
			// Unlike the zoom and memo handlers above it, the range handler below does not check
			// _updatingValue, so values set in code are also sent to the command.
			if (_updatingValue)
				return;
			_owner.SetCommandValue(command, zoomSpinBox.Value);
		}

		private void Controlbar_MemoBoxValueChanged(object sender, EventArgs e, DorvetecCommand command)
		{
			var memoBox = sender as MemoEdit;
			if (_updatingValue)
				return;
			_owner.SetCommandValue(command, memoBox.Text);
		}

		private void Controlbar_RangeTrackBarValueChanged(object sender, EventArgs e, DorvetecCommand command)
		{
			var rangeBar = sender as RangeTrackBarControl;
			// This is kind of a hack, but the range track bar is natively 0-100, and the design tension is between Protection threshold vs Disturbance threshold
			//	We are giving these displayed ranges of 0-500, so need a conversion here.
			_owner.SetCommandValue(command,
			                        new Tuple<int, int>(
				                        rangeBar.Value.Minimum * RangeTrackBarDisplayConversionFactor,
				                        rangeBar.Value.Maximum * RangeTrackBarDisplayConversionFactor));
		}

		private void Controlbar_RangeTrackBarTollTip(object sender, TrackBarValueToolTipEventArgs e, DorvetecCommand command)
		{
			// This is kind of a hack, but the range track bar is natively 0-100, and the design tension is between Protection threshold vs Disturbance threshold
			//	We are giving these displayed ranges of 0-500, so need a conversion here. Perhaps a property on the BarEditItemDescription coming from the command set
			//	could be more elegant than the DorvetecCommand check being latched onto here.
			if (command == DorvetecCommand.SetTargetRangeLimits)
			{
				var rangeBar = sender as RangeTrackBarControl;
				var min = rangeBar.Value.Minimum * RangeTrackBarDisplayConversionFactor;
				var max = rangeBar.Value.Maximum * RangeTrackBarDisplayConversionFactor;
				var toolTipText = $"{min}% or less is Risky;  {max}% or greater is Safe";
				e.ShowArgs.ToolTip = toolTipText;
			}
		}

		public override void LongDescription(object internalItem, string value)
		{
			ToolTipHelper.SetToolTipText(internalItem, value);
		}

		public override void Caption(object internalItem, string value)
		{
			ToolTipHelper.SetToolTipTitle(internalItem, value);
		}

		private void barEditItem_EditValueChanged(object sender, EventArgs e)
		{
			UpdateCommandValue(sender);
		}

		/// <summary>
		/// Sets the current value and then executes it; the editor-specific handlers report through
		/// the owner instead.
		/// </summary>
		private void UpdateCommandValue(object internalItem)
		{
			if (_updatingValue)
				return;
			var info = GetCommand(internalItem);
			var barEditItem = (BarEditItem)internalItem;
			info.SetCurrentValue(barEditItem.EditValue);
			info.Execute();
		}
	}
}
