// Stand-in for DevExpress XtraNavBar.ViewInfo: the view kinds a NavBarControl can take (registrators making view
// infos), the hit information they compute, and the link drawing and hint arguments.
using System.Drawing;
using DevExpress.Utils.Drawing;

namespace DevExpress.XtraNavBar.ViewInfo
{
    public enum NavBarHitTest { None, Link, LinkCaption, LinkImage, GroupTop, GroupCaption, GroupBottom, ContentButton, PageButton, ExpandButton, NavigationPaneOverflowPanel, NavigationPaneSplitter, ClientArea }

    public class NavBarHitInfo
    {
        public NavBarHitInfo(NavBarControl navBar)
        {
            NavBar = navBar;
        }

        public NavBarControl NavBar { get; }
        public NavBarHitTest HitTest { get; internal set; }
        public Point HitPoint { get; internal set; }
        public NavBarItemLink Link { get; internal set; }
        public NavBarGroup Group { get; internal set; }
        public bool InLink => Link != null;
        public bool InGroup => Group != null;
        public bool InGroupCaption => HitTest == NavBarHitTest.GroupCaption;
    }

    public class NavBarNavigationPaneHitInfo : NavBarHitInfo
    {
        public NavBarNavigationPaneHitInfo(NavBarControl navBar) : base(navBar) { }
    }

    public class NavBarViewInfo
    {
        public NavBarViewInfo(NavBarControl navBar)
        {
            NavBar = navBar;
        }

        public NavBarControl NavBar { get; }

        /// <summary>The link or group under a point of the control.</summary>
        public virtual NavBarHitInfo CalcHitInfo(Point p)
        {
            var info = new NavBarHitInfo(NavBar) { HitPoint = p, HitTest = NavBarHitTest.ClientArea };
            var link = NavBar.LinkAt(p);
            if (link != null)
            {
                info.Link = link;
                info.Group = link.Group;
                info.HitTest = NavBarHitTest.Link;
            }
            return info;
        }

        protected virtual void DoContentButtonPress() { }
    }

    public class NavigationPaneViewInfo : NavBarViewInfo
    {
        public NavigationPaneViewInfo(NavBarControl navBar) : base(navBar) { }
    }

    public class SkinNavigationPaneViewInfo : NavigationPaneViewInfo
    {
        public SkinNavigationPaneViewInfo(NavBarControl navBar) : base(navBar) { }
    }

    public abstract class BaseViewInfoRegistrator
    {
        public abstract string ViewName { get; }

        public virtual NavBarViewInfo CreateViewInfo(NavBarControl navBar) => new NavBarViewInfo(navBar);
    }

    public class SkinNavigationPaneViewInfoRegistrator : BaseViewInfoRegistrator
    {
        public override string ViewName => "SkinNavigationPane";

        public override NavBarViewInfo CreateViewInfo(NavBarControl navBar) => new SkinNavigationPaneViewInfo(navBar);
    }

    public class NavLinkInfoArgs : ObjectInfoArgs
    {
        public NavLinkInfoArgs(NavBarItemLink link)
        {
            Link = link;
        }

        public NavBarItemLink Link { get; }
    }

    public class NavBarHintInfo
    {
        public NavBarHintInfo(object hintObject)
        {
            HintObject = hintObject;
        }

        public object HintObject { get; }
    }
}
