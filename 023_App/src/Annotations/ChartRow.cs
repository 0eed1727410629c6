/*
 * Holds one chart row of state observations and draws them as time items on a layer of the shared
 * host. It also tracks the lowest and highest value seen across the items it places. Items reach
 * the host in one of two ways: directly through AddItem, or in bulk when RefreshItems makes the
 * binding list raise a Reset and OnItemsChanged places every stored item. The layer key and row
 * tag must be set before placing or disposing, because both are passed to the host.
 */
using System;
using System.ComponentModel;
using App.OwnerGantt;
using App.Tables.Columns;

namespace Annotations
{
	internal class ChartRow : INotifyPropertyChanged, IDisposable
	{
		internal ChartRow(string stateName, string initialValue, ChartHost timeline)
		{
			SetRowName(stateName);
			SetRowGroup(initialValue);
			DataTimeline = timeline;
			items.ListChanged += OnItemsChanged;
		}

		private String name;

		private String rowGroup;

		private Object rowTag;

		private Object layerKey;

		internal TimelineBase.RowNode settings;

		private ChartHost DataTimeline;

		/// <summary>
		/// Starts at the opposite extremes so that the first placed item's Math.Min and Math.Max
		/// take that item's own values.
		/// </summary>
		private double ObservedMin = Double.MaxValue;

		private double ObservedMax = Double.MinValue;

		public readonly BindingList<StateItem> items = new BindingList<StateItem>();

		internal void ResetExtents()
		{
			DataTimeline.ClearLayer(GetLayerKey());
			ObservedMin = Double.MaxValue;
			ObservedMax = Double.MinValue;
		}

		/// <summary>
		/// True only stores the item; the add raises ItemAdded, not Reset, so the item is drawn at
		/// the next RefreshItems. False draws the item at once without storing it.
		/// </summary>
		internal void AddItem(StateItem o, Boolean updateVisualScales)
		{
			if (updateVisualScales)
			{
				items.Add(o);
			}
			else
			{
				PlaceItem(o);
			}
		}

		private void PlaceItem(StateItem o)
		{
			ObservedMin = Math.Min(ObservedMin, o.GetMinValue());
			ObservedMax = Math.Max(ObservedMax, o.GetMaxValue());

			// Zero-length items still widen the extents but get no time item.
			if (o.Duration > TimeSpan.Zero)
			{
				o.SetUserReference(DataTimeline.AddTimeItemToLayer(GetLayerKey(), o, o.StartTime, o.EndTime));
			}
		}

		internal void RefreshItems()
		{
			items.ResetBindings();
		}

		private void OnItemsChanged(Object sender, ListChangedEventArgs args)
		{
			if (args.ListChangedType == ListChangedType.Reset)
			{
				foreach (StateItem o in items)
				{
					PlaceItem(o);
				}
			}
		}

		internal String GetRowName()
		{
			return name;
		}

		private void SetRowName(String value)
		{
			name = value;
		}

		internal String GetRowGroup()
		{
			return rowGroup;
		}

		private void SetRowGroup(String value)
		{
			rowGroup = value;
		}

		public double GetMinimum()
		{
			return ObservedMin;
		}

		public double GetMaximum()
		{
			return ObservedMax;
		}

		internal Object GetRowTag()
		{
			return rowTag;
		}

		internal void SetRowTag(Object value)
		{
			rowTag = value;
		}

		internal Object GetLayerKey()
		{
			return layerKey;
		}

		internal void SetLayerKey(Object value)
		{
			layerKey = value;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(String propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		~ChartRow()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private Boolean _disposed;

		private void Dispose(Boolean disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The host is called before the key, the tag and the host reference are
					// nulled, because each of these calls needs them.
					DataTimeline.ClearLayer(GetLayerKey());
					SetLayerKey(null);
					DataTimeline.RemoveRow(GetRowTag());
					SetRowTag(null);
					// Unsubscribing must come before Clear: Clear raises a Reset, which would
					// otherwise place every item on the host again.
					items.ListChanged -= OnItemsChanged;
					items.Clear();
					DataTimeline = null;
				}

				_disposed = true;
			}
		}
	}
}
