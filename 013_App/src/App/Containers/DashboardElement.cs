/*
 * Wraps additional info as a dashboard element that writes XML under the name Dashboard and
 * returns that info through a cast of the host.
 */
using App.Support2;
using App.Tokens;

namespace App.Containers {
	internal class DashboardElement : DashboardElementBase {
		public AdditionalInfo GetDashboardView() => (AdditionalInfo) host;

		public DashboardElement(AdditionalInfo info) : base(info) { }
		public override string Description => LocalizedStrings.DashboardViewDescription();
		public override string XmlElementName => "Dashboard";
	}
}
