/*
 * Collects one entity's task, resource-usage and constraint items, wraps each record in a display
 * item and draws it on that entity's layer in the row tree host. A flag decides whether the
 * wrapped item is also kept in a list. The Find methods search those lists by reference to the
 * source record. Layers are set from outside through the setters; while a layer is null, items for
 * it are built but not drawn. ClearAll empties the three drawn layers and all three lists.
 */
using GanttRowTree = App.Interop.IGanttControl;
using System;
using System.Collections.Generic;
using System.Linq;
using App.OwnerGantt;
using App.Tables.Columns;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace Annotations
{
	internal class EntityTimeline : IDisposable
	{
		internal EntityTimeline(String key, GanttHost dataTablesCache, GanttRowTree dataTimeline)
		{
			Key = key;
			DataTablesCache = dataTablesCache;
			DataTimeline = dataTimeline;
		}

		private readonly String Key;

		private readonly GanttHost DataTablesCache;

		private readonly GanttRowTree DataTimeline;

		/// <summary>
		/// Layer handles are opaque objects from the host; null means that kind of item is not
		/// shown for this entity.
		/// </summary>
		private Object ItemLayer;

		private Object TaskLayer;

		private Object SpareLayerOne;

		private Object ResourceLayer;

		private Object SpareLayerTwo;

		private Object ConstraintLayer;

		private Object SpareLayerThree;

		public readonly List<TaskItem> taskItems = new List<TaskItem>();

		public readonly List<ResourceUsageItem> resourceItems = new List<ResourceUsageItem>();

		public readonly List<ConstraintView> constraintItems = new List<ConstraintView>();

		public String GetName()
		{
			return Key;
		}

		public Object GetItemLayer()
		{
			return ItemLayer;
		}

		public void SetItemLayer(Object layer)
		{
			ItemLayer = layer;
		}

		public Object GetTaskLayer()
		{
			return TaskLayer;
		}

		public void SetTaskLayer(Object layer)
		{
			TaskLayer = layer;
		}

		public Object GetSpareLayerOne()
		{
			return SpareLayerOne;
		}

		public void SetSpareLayerOne(Object layer)
		{
			SpareLayerOne = layer;
		}

		public Object GetResourceLayer()
		{
			return ResourceLayer;
		}

		public void SetResourceLayer(Object layer)
		{
			ResourceLayer = layer;
		}

		public Object GetSpareLayerTwo()
		{
			return SpareLayerTwo;
		}

		public void SetSpareLayerTwo(Object layer)
		{
			SpareLayerTwo = layer;
		}

		public Object GetConstraintLayer()
		{
			return ConstraintLayer;
		}

		public void SetConstraintLayer(Object layer)
		{
			ConstraintLayer = layer;
		}

		public Object GetSpareLayerThree()
		{
			return SpareLayerThree;
		}

		public void SetSpareLayerThree(Object layer)
		{
			SpareLayerThree = layer;
		}

		/// <summary>
		/// Null layers are skipped so that ClearAll can run before every layer is assigned.
		/// </summary>
		internal void ClearLayer(Object layer)
		{
			if (layer != null)
			{
				DataTimeline.ClearLayer(layer);
			}
		}

		internal void ClearAll()
		{
			ClearLayer(GetTaskLayer());
			ClearLayer(GetResourceLayer());
			ClearLayer(GetConstraintLayer());
			taskItems.Clear();
			resourceItems.Clear();
			constraintItems.Clear();
		}

		/// <summary>
		/// The item is drawn whether or not it is kept; only kept items can later be found by
		/// FindTask.
		/// </summary>
		internal void AddTask(ITaskRecord tr, Boolean updateVisualScales)
		{
			var o = new TaskItem(tr, DataTablesCache, ObjectClassKind.Entity);
			if (updateVisualScales)
			{
				taskItems.Add(o);
			}

			if (GetTaskLayer() == null)
			{
				return;
			}

			// The handle returned by the host is stored on the item, tying the drawn bar back to
			// it.
			o.SetUserReference(DataTimeline.AddTimeItemToLayer(GetTaskLayer(), o, o.StartTime, o.EndTime));
		}

		internal TaskItem FindTask(ITaskRecord tr)
		{
			return taskItems.FirstOrDefault(o => o.GetItem() == tr);
		}

		internal void AddResourceUsage(IResourceUsageRecord rr, Boolean updateVisualScales)
		{
			var o = new ResourceUsageItem(rr, DataTablesCache, UsageViewKind.Entity, null);
			if (updateVisualScales)
			{
				resourceItems.Add(o);
			}

			if (GetResourceLayer() == null)
			{
				return;
			}

			o.SetUserReference(DataTimeline.AddTimeItemToLayer(GetResourceLayer(), o, o.StartTime, o.EndTime));
		}

		internal ResourceUsageItem FindResourceUsage(IResourceUsageRecord rr)
		{
			// Matches on the usage record returned by GetUserReference, because this item type's
			// GetItem yields a flag rather than the record.
			return resourceItems.FirstOrDefault(o => o.GetUserReference() == rr);
		}

		internal void AddConstraint(IConstraintRecord cr, RowLayerKind restrictV, Boolean updateVisualScales)
		{
			var o = new ConstraintView(cr, DataTablesCache, restrictV, true);
			if (updateVisualScales)
			{
				constraintItems.Add(o);
			}

			if (GetConstraintLayer() == null)
			{
				return;
			}

			o.SetUserReference(DataTimeline.AddTimeItemToLayer(GetConstraintLayer(), o, o.StartTime, o.EndTime));
		}

		internal ConstraintView FindConstraint(IConstraintRecord cr)
		{
			return constraintItems.FirstOrDefault(o => o.GetItem() == cr);
		}

		~EntityTimeline()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private Boolean _disposed;

		/// <summary>
		/// Releasing only empties the task and resource lists; layers on the host are left as they
		/// are.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					taskItems.Clear();
					resourceItems.Clear();
				}

				_disposed = true;
			}
		}
	}
}
