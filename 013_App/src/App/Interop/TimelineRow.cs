/*
 * Backs one row of the resource Gantt view: it holds the row's ValueItems, draws them on the row's
 * layer and tracks the lowest and highest value they reach. Items added to the list are drawn only
 * when RefreshItems raises a Reset, which draws every listed item. Items added with addToList
 * false are drawn at once and not stored. ResetLayer clears the layer and the range, and Dispose
 * removes the row from the view.
 */
using System;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using Timeline;
using GalteZa;
using Dorvetec.DorvetecEnums;

namespace App.Interop
{
	class TimelineRow : INotifyPropertyChanged, IDisposable
	{
		private string rowName;
		private string rowCategory;
		/// <summary>
		/// The bounds start inverted so that the first item sets both; while no item has been
		/// drawn, min stays above max.
		/// </summary>
		private double minValue = double.MaxValue;
		private double maxValue = double.MinValue;

		private object tag;
		private object layerKey;

		public readonly BindingList<ValueItem> items = new BindingList<ValueItem>();

		internal ScheduleGridBase.GridRowNode graphic = null;
		private IResourceGanttView view;
		private bool disposed = false;
		private PropertyChangedEventHandler propertyChanged = null;

		internal TimelineRow(string name, string category, IResourceGanttView ganttView)
		{
			SetRowName(name);
			SetRowCategory(category);
			view = ganttView;
			items.ListChanged += OnListChanged;
		}

		internal void ResetLayer()
		{
			view.ClearLayer(GetLayerKey());
			minValue = double.MaxValue;
			maxValue = double.MinValue;
		}

		/// <summary>
		/// Adding to the list raises ItemAdded, which OnListChanged ignores, so such items are not
		/// drawn until RefreshItems.
		/// </summary>
		internal void AddItem(ValueItem item, bool addToList)
		{
			if (addToList)
			{
				items.Add(item);
			}
			else
			{
				AddToLayer(item);
			}
		}

		private void AddToLayer(ValueItem item)
		{
			// Example: an item running from 2 to 5 on a fresh row sets min to 2 and max to 5.
			minValue = Math.Min(minValue, Math.Min(item.ValueAtStart(), item.ValueAtEnd()));
			maxValue = Math.Max(maxValue, Math.Max(item.ValueAtStart(), item.ValueAtEnd()));

			// Items of zero or negative length still widen the range but are not drawn; the
			// control's return value is stored on the item.
			if (item.Duration > TimeSpan.Zero)
			{
				item.SetUserReference(view.AddTimeItemToLayer(GetLayerKey(), item, item.StartTime, item.EndTime));
			}
		}

		internal void RefreshItems()
		{
			items.ResetBindings();
		}

		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			// Each Reset draws every listed item again and widens the range; nothing here removes
			// copies already on the layer, which ResetLayer's ClearLayer does.
			if (e.ListChangedType == ListChangedType.Reset)
			{
				foreach (ValueItem item in items)
				{
					AddToLayer(item);
				}
			}
		}

		internal string GetRowName()
		{ return rowName; }
		private void SetRowName(string name)
		{ rowName = name; }

		internal string GetRowCategory()
		{ return rowCategory; }
		private void SetRowCategory(string category)
		{ rowCategory = category; }

		public double GetMinValue()
		{
			return minValue;
		}
		public double GetMaxValue()
		{
			return maxValue;
		}

		// The resource Gantt reads the row's value range under these names.
		public double C() => GetMinValue();

		public double c() => GetMaxValue();

		internal object GetTag()
		{ return tag; }
		internal void SetTag(object value)
		{ tag = value; }

		internal object GetLayerKey()
		{ return layerKey; }
		internal void SetLayerKey(object value)
		{ layerKey = value; }

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Subscribes without a lock: it builds the combined delegate from the value read,
				// and retries if another thread changed the field before CompareExchange could
				// swap it.
				PropertyChangedEventHandler current, expected;
				current = propertyChanged;
				do
				{
					expected = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange(ref propertyChanged, combined, expected);
				} while (current != expected);
			}
			remove
			{
				PropertyChangedEventHandler current, expected;
				current = propertyChanged;
				do
				{
					expected = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange(ref propertyChanged, combined, expected);
				} while (current != expected);
			}
		}

		~TimelineRow()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					view.ClearLayer(GetLayerKey());
					SetLayerKey((object)null);

					view.RemoveRow(GetTag());
					SetTag(null);

					// The handler is unhooked before Clear, since Clear raises a Reset that would
					// otherwise run OnListChanged after the layer was cleared.
					items.ListChanged -= OnListChanged;
					items.Clear();
					view = null;
				}
				disposed = true;
			}
		}
	}
}
