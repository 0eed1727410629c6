using Commands;

namespace App.Resources
{
    /// <summary>
    /// Names of the render systems that can be selected, kept as constants so that every caller
    /// compares against the same spelling.
    /// </summary>
    static class RenderSystemNames
    {
        /// <summary>
        /// DirectX render system name.
        /// </summary>
        public const string DirectX = "DirectX";

        /// <summary>
        /// OpenGL render system name.
        /// </summary>
        public const string OpenGL = "OpenGL";

        /// <summary>
        /// Software DirectX render system name.
        /// </summary>
        public const string SoftwareDirectX = "SoftwareDirectX";

        /// <summary>
        /// DirectX 9Ex render system name.
        /// </summary>
        public const string DirectX9Ex = "DirectX9Ex";

        /// <summary>
        /// DirectX 9 render system name.
        /// </summary>
        public const string DirectX9 = "DirectX9";

        /// <summary>
        /// DirectX 11 render system name.
        /// </summary>
        public const string DirectX11 = "DirectX11";

        /// <summary>
        /// Software DirectX 9 render system name.
        /// </summary>
        public const string SoftwareDirectX9 = "SoftwareDirectX9";

        /// <summary>
        /// Software DirectX 11 render system name.
        /// </summary>
        public const string SoftwareDirectX11 = "SoftwareDirectX11";
    }

    /// <summary>
    /// Creates the docking hosts that views are placed into, with one primary host and any number
    /// of secondary hosts.
    /// </summary>
    interface IRenderTargetFactory
    {
        IDockPanelHost CreatePrimary();
        /// <summary>
        /// The container kind decides what sort of secondary host is built.
        /// </summary>
        IDockPanelHost CreateSecondary(ViewContainerKind containerKind);
    }

    /// <summary>
    /// Takes the three values as plain objects and returns an int result.
    /// </summary>
    delegate int CompareHandler(object wParam, object lParam, object handled);

    /// <summary>
    /// Raised for a viewport, together with the index of the dock area that the viewport sits in.
    /// </summary>
    delegate void ViewportEventHandler(NativeSession session, ViewportState state, int dockAreaIndex);

    /// <summary>
    /// Wraps a docking control, and each hosted control appears as a titled tab.
    /// </summary>
    interface IDockPanelHost
    {
        System.Windows.Forms.Control Control { get; }

        /// <summary>
        /// Each tab has two images, one for the off state and one for the on state, plus a tooltip.
        /// </summary>
        void AddControl(System.Windows.Forms.Control control, string title, System.Drawing.Image tabImageOff, System.Drawing.Image tabImageOn, string tabToolTip);

        void ShowControl(System.Windows.Forms.Control control);

        void RemoveControl(System.Windows.Forms.Control control);

        void SetControlTitle(System.Windows.Forms.Control control, string value);

        void FocusActiveControl();
    }

    /// <summary>
    /// A session of the native library a ViewportEventHandler reports on; managed code holds it
    /// only as a handle and passes it back.
    /// </summary>
    class NativeSession
    {
    }

    /// <summary>
    /// The state of the viewport a ViewportEventHandler reports; a handle passed back unread.
    /// </summary>
    class ViewportState
    {
    }
}
