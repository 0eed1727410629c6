using App.Drawing;

namespace App.Containers {
	/// <summary>
	/// A drawing view over the graphics of a facility model: the facility view's object view or the
	/// dashboard's graphics. It draws with the symbol editor's tools into that host.
	/// </summary>
	internal abstract class DashboardElementBase : AgentModel.SymbolEditor {
		/// <summary>
		/// The host the view was created over; subclasses read it back as their own kind of host.
		/// </summary>
		protected readonly ObjectHost host;

		protected DashboardElementBase(ObjectHost host) : base(host) {
			this.host = host;
		}

		/// <summary>
		/// Whether the view shows its link labels: the setting the link label toggle flips (read as
		/// the toggle reads it back), which the object view's link animation then follows.
		/// </summary>
		public bool y() => GetLinkLabelsVisible();
	}
}
