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

	}
}
