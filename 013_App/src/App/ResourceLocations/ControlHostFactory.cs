/*
 * Builds the hosts that views are placed in. CreatePrimary adds a SwitchOutView filling the given
 * host control and wraps it in a ControlHostAdapter. CreateSecondary picks the host from the
 * container kind: Option1 gives a DocumentHost using the stored environment and export settings,
 * Option3 a DockPanelHost, and any other kind a NavBarHost. Secondary containers are not added to
 * any parent here.
 */
namespace App.ResourceLocations
{
    using System.Windows.Forms;
    using App.ChartHosting;
    using App.Editors;
    using App.Resources;
    using Commands;
    using Engine;
    using ViewContainerKind = global::Commands.ViewContainerKind;

    class ControlHostFactory : IRenderTargetFactory
    {
        private readonly Control hostControl;
        private readonly object environment;
        private readonly ExportSettings settings;

        public ControlHostFactory(Control control, object environment, ExportSettings settings)
        {
            this.hostControl = control;
            this.environment = environment;
            this.settings = settings;
        }

        public IDockPanelHost CreatePrimary()
        {
            SwitchOutView contr = new();
            contr.Dock = DockStyle.Fill;
            contr.Visible = true;
            var res = new ControlHostAdapter(contr);

            this.hostControl.Controls.Add(contr);
            return res;
        }

        public IDockPanelHost CreateSecondary(ViewContainerKind docking)
        {
            if (docking == ViewContainerKind.Option1)
            {
                DockedViewContainer ctrl = new();
                ctrl.SetMenuManager(this.environment);
                return new DocumentHost(ctrl, this.settings);
            }
            if (docking == ViewContainerKind.Option3)
            {
                return new DockPanelHost(new DockContainer());
            }
            return new NavBarHost(new NavBarContainer());
        }
    }
}
