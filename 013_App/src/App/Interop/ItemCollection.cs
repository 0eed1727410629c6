/*
 * Keeps one named set of Gantt items in three lists (tasks, resource usages and constraints), each
 * paired with an optional layer object on the shared Gantt control. Each Add method wraps a record
 * in its item type and can keep it in the matching list. It draws the item only when that list's
 * layer has been set, and stores the handle the control returns on the item. ClearAll empties the
 * three layers and their lists together. A layer must be assigned before an item is added, or this
 * class never draws that item.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Timeline;
using GalteZa;
using Dorvetec.DorvetecEnums;

namespace App.Interop
{
	class ItemCollection : IDisposable
	{
		private readonly string name;
		private readonly IModelResults results;
		private readonly IGanttControl ganttControl;
		/// <summary>
		/// The seven layer slots hold objects set by the caller; methods here read only the task,
		/// resource and constraint layers.
		/// </summary>
		private object layerSlotA;
		private object taskLayer;
		private object layerSlotC;
		private object resourceLayer;
		private object layerSlotE;
		private object constraintLayer;
		private object layerSlotG;
		private bool disposed = false;

		public readonly List<TaskItem> taskItems = new List<TaskItem>();
		public readonly List<UsageItem> resourceItems = new List<UsageItem>();
		public readonly List<ConstraintItem> constraintItems = new List<ConstraintItem>();

		internal ItemCollection(string name, IModelResults results, IGanttControl ganttControl)
		{
			this.name = name;
			this.results = results;
			this.ganttControl = ganttControl;
		}

		public string GetName()
		{
			return name;
		}

		public object GetLayerSlotA()
		{
			return layerSlotA;
		}
		public void SetLayerSlotA(object value)
		{
			layerSlotA = value;
		}
		public object GetTaskLayer()
		{
			return taskLayer;
		}
		public void SetTaskLayer(object value)
		{
			taskLayer = value;
		}
		public object GetLayerSlotC()
		{
			return layerSlotC;
		}
		public void SetLayerSlotC(object value)
		{
			layerSlotC = value;
		}
		public object GetResourceLayer()
		{
			return resourceLayer;
		}
		public void SetResourceLayer(object value)
		{
			resourceLayer = value;
		}
		public object GetLayerSlotE()
		{
			return layerSlotE;
		}
		public void SetLayerSlotE(object value)
		{
			layerSlotE = value;
		}
		public object GetConstraintLayer()
		{
			return constraintLayer;
		}
		public void SetConstraintLayer(object value)
		{
			constraintLayer = value;
		}
		public object GetLayerSlotG()
		{
			return layerSlotG;
		}
		public void SetLayerSlotG(object value)
		{
			layerSlotG = value;
		}

		/// <summary>
		/// A null layer means none was assigned, so it is skipped instead of being passed to
		/// ClearLayer.
		/// </summary>
		internal void ClearLayerIfSet(object layer)
		{
			if (layer != null)
			{
				ganttControl.ClearLayer(layer);
			}
		}

		/// <summary>
		/// Only the task, resource and constraint layers are cleared; the other four slots keep
		/// their values.
		/// </summary>
		internal void ClearAll()
		{
			ClearLayerIfSet(GetTaskLayer());
			ClearLayerIfSet(GetResourceLayer());
			ClearLayerIfSet(GetConstraintLayer());
			taskItems.Clear();
			resourceItems.Clear();
			constraintItems.Clear();
		}

		/// <summary>
		/// With addToList false the item is drawn but not kept, so FindTaskItem cannot return it
		/// later; with no task layer it is kept but never drawn.
		/// </summary>
		internal void AddTaskItem(GalteZa.ITaskRecord task, bool addToList)
		{
			var obj = new TaskItem(task, results, GanttLayerState.Expanded);
			if (addToList) taskItems.Add(obj);
			if (GetTaskLayer() == null) return;
			// The value the control returns for the drawn item is stored on the item through
			// SetUserReference.
			obj.SetUserReference(ganttControl.AddTimeItemToLayer(GetTaskLayer(), obj, obj.StartTime, obj.EndTime));
		}

		internal TaskItem FindTaskItem(GalteZa.ITaskRecord task)
		{
			return taskItems.FirstOrDefault(item => item.GetRecord() == task);
		}

		internal void AddResourceItem(GalteZa.IResourceUsageRecord usage, bool addToList)
		{
			var obj = new UsageItem(usage, results, GanttItemKind.Detail);
			if (addToList) resourceItems.Add(obj);
			if (GetResourceLayer() == null) return;
			obj.SetUserReference(ganttControl.AddTimeItemToLayer(GetResourceLayer(), obj, obj.StartTime, obj.EndTime));
		}

		internal UsageItem FindResourceItem(GalteZa.IResourceUsageRecord usage)
		{
			// Matches on GetUserReference, which for UsageItem returns the wrapped usage record;
			// comparison is by reference and the first match wins.
			return resourceItems.FirstOrDefault(item => item.GetUserReference() == usage);
		}

		internal void AddConstraintItem(GalteZa.IConstraintRecord constraint, GanttRangeMode rangeMode, bool addToList)
		{
			var obj = new ConstraintItem(constraint, results, rangeMode, true);
			if (addToList) constraintItems.Add(obj);
			if (GetConstraintLayer() == null) return;
			obj.SetUserReference(ganttControl.AddTimeItemToLayer(GetConstraintLayer(), obj, obj.StartTime, obj.EndTime));
		}

		internal ConstraintItem FindConstraintItem(GalteZa.IConstraintRecord constraint)
		{
			return constraintItems.FirstOrDefault(item => item.GetRecord() == constraint);
		}

		~ItemCollection()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The list clearing runs only on the Dispose path (disposing true), not from the
		/// finalizer; the flag makes repeat calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					taskItems.Clear();
					resourceItems.Clear();
				}
				disposed = true;
			}
		}
	}
}
