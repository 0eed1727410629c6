/*
 * Serves interactive dashboard data for one experiment, reading values and cache info from the
 * store's section view for the interactive kind. The constructor subscribes to the experiment. A
 * run start or a content change stops the reload and starts it again. A finished run stops the
 * reload and raises the data-changed notification so that views read the new results.
 */
using System;
using AddInRegistry;
using App.Adapters;
using App.Experimentation;
using Commands;

namespace App.Drawing {
	internal class InteractiveDashboard : DashboardReportBase {
		private readonly Experiment2 experiment;

		public InteractiveDashboard(ProjectController controller, Experiment2 source) : base(controller, source.ModelDocument()) {
			experiment = source;
			experiment.RunCompleted += OnRunCompleted;
			experiment.AddContentChanged(OnContentChanged);
			experiment.RunStarted += OnRunStarted;
		}

		public override ExperimentRunner.SectionKind DashboardType => ExperimentRunner.SectionKind.Interactive;

		/// <summary>
		/// The experiment is passed along so that the section view can compute the value against
		/// it.
		/// </summary>
		protected override object GetDataCore(string name) => dashboardStore.GetSectionView(DashboardType).GetInteractiveValue(name, experiment);

		public override string GetDataCacheInfo(string name) => dashboardStore.GetSectionView(DashboardType).GetInteractiveCacheInfo(name);

		public override void SetDataCacheInfo(string name, string cacheInfo) {
			dashboardStore.GetSectionView(DashboardType).SetInteractiveCacheInfo(name, cacheInfo);
		}

		/// <summary>
		/// Store "S" and experiment "E" give the prefix "S_E_Interactive".
		/// </summary>
		public override string DashboardIdPrefix => $"{dashboardStore.Name}_{experiment.Name}_Interactive";

		private void OnRunCompleted(object sender, EventArgs e) {
			// The reload is stopped before the data-changed notification is raised.
			StopReload();
			base.OnDataChanged(EventArgs.Empty);
		}

		private void OnContentChanged(object sender, EventArgs e) {
			StopReload();
			StartReload();
		}

		private void OnRunStarted(object sender, EventArgs e) {
			StopReload();
			StartReload();
		}
	}
}
