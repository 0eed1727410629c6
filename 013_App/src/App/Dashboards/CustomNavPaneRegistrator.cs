/*
 * Registers a skinned navigation-pane view named "MyNavPane" whose view info is a
 * CustomNavPaneViewInfo for the given control.
 */
using DevExpress.XtraNavBar.ViewInfo;
using DevExpress.XtraNavBar;

namespace App.Dashboards;

internal class CustomNavPaneRegistrator : SkinNavigationPaneViewInfoRegistrator
{
	public override NavBarViewInfo CreateViewInfo(NavBarControl navBar)
	{
		return new CustomNavPaneViewInfo(navBar);
	}

	public override string ViewName
	{
		get
		{
			return "MyNavPane";
		}
	}
}
