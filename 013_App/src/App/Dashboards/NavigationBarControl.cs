/*
 * Navigation bar with a 140-pixel expanded navigation pane that adds the custom "MyNavPane" view
 * after the base views are registered, for both run time and design time.
 */
using System.Diagnostics.CodeAnalysis;
using DevExpress.XtraNavBar.ViewInfo;
using DevExpress.XtraNavBar;

namespace App.Dashboards;

internal class NavigationBarControl : NavBarControl
{
	public NavigationBarControl()
	{
		InitializeComponent();
	}

	[SuppressMessage("ReSharper", "BuiltInTypeReferenceStyle")]
	private void InitializeComponent()
	{
		((System.ComponentModel.ISupportInitialize)this).BeginInit();
		SuspendLayout();
		OptionsNavPane.ExpandedWidth = 140;
		((System.ComponentModel.ISupportInitialize)this).EndInit();
		ResumeLayout(false);
	}

	protected override void RegisterAvailableNavBarViews()
	{
		base.RegisterAvailableNavBarViews();
		AvailableNavBarViews.Add(new CustomNavPaneRegistrator());
	}

	protected override void RegisterDesignTimeViews()
	{
		base.RegisterDesignTimeViews();
		AvailableNavBarViews.Add(new CustomNavPaneRegistrator());
	}
}
