/*
 * Skinned navigation-pane view info that does nothing on content-button presses and replaces
 * page-button hits with a fresh navigation-pane hit info.
 */
using DevExpress.XtraNavBar.ViewInfo;
using DevExpress.XtraNavBar;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace App.Dashboards;

internal class CustomNavPaneViewInfo : SkinNavigationPaneViewInfo
{
	public CustomNavPaneViewInfo(NavBarControl navBar) : base(navBar)
	{
	}

	protected override void DoContentButtonPress()
	{
	}

	/// <summary>
	/// Any hit other than a page button is returned exactly as the base calculation produced it.
	/// </summary>
	public override NavBarHitInfo CalcHitInfo(Point p)
	{
		NavBarHitInfo hitInfo = base.CalcHitInfo(p);
		if (hitInfo.HitTest == NavBarHitTest.PageButton)
		{
			return new NavBarNavigationPaneHitInfo(base.NavBar);
		}
		return hitInfo;
	}
}
