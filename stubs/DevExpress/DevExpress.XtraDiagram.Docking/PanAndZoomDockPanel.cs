// Stand-in for DevExpress XtraDiagram.Docking: PanAndZoomDockPanel, a dock panel with zoom buttons for a diagram.
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;

namespace DevExpress.XtraDiagram.Docking
{
    public class PanAndZoomDockPanel : DockPanel
    {
        public PanAndZoomDockPanel()
        {
            var zoomIn = new Button { Text = "+", Dock = DockStyle.Left, Width = 30 };
            var zoomOut = new Button { Text = "−", Dock = DockStyle.Left, Width = 30 };
            var fit = new Button { Text = "Fit", Dock = DockStyle.Left, Width = 40 };
            zoomIn.Click += (sender, e) => { if (Diagram != null) Diagram.OptionsView.ZoomFactor *= 1.2f; };
            zoomOut.Click += (sender, e) => { if (Diagram != null) Diagram.OptionsView.ZoomFactor /= 1.2f; };
            fit.Click += (sender, e) => Diagram?.FitToDrawing();
            ControlContainer.Controls.Add(fit);
            ControlContainer.Controls.Add(zoomOut);
            ControlContainer.Controls.Add(zoomIn);
        }

        public DiagramControl Diagram { get; set; }
        public bool FloatVertical { get; set; }
    }
}
