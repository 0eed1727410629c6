/*
 * Lists the performance summary entries of every data table in a run, rebuilt in full by
 * ReloadRows.
 */
using System;
using System.ComponentModel;
using AddInRegistry;
using App.ResourceLocations;
using App.Tables;
using Dorvetec.Containers;

namespace App.Definitions
{
	internal class TargetPerformanceBindingList : BindingList<TableTargetPerformanceSummaryResult>
	{
		public TargetPerformanceBindingList(ExperimentRunner model)
		{
			this.modelManager = model;
		}

		private IDisposable EnterBindingOperations()
		{
			// Passes a scope helper this list, false, the current RaiseListChangedEvents value, a
			// setter for that flag and a callback that calls ResetBindings; ReloadRows disposes
			// the scope after refilling.
			return App.OwnerGantt.ValueScope.CreateScope<TargetPerformanceBindingList, bool>(this, false, RaiseListChangedEvents, (bindingList, raiseListChanged) => bindingList.RaiseListChangedEvents = raiseListChanged, bindingList => bindingList.ResetBindings());
		}

		public void ReloadRows()
		{
			using (EnterBindingOperations())
			{
				// reload everything
				this.Clear();
				foreach (Table2 table in modelManager.GetDataManager().GetAllDataTables())
				{
					var result = table.GetExportTracker().BuildSummaries();
					// A table returning null adds no entries.
					if (result != null)
					{
						foreach (var s in result)
						{
							this.Add(s);
						}
					}
				}
			}
		}

		public void a() => ReloadRows();

		private readonly ExperimentRunner modelManager;
	}
}
