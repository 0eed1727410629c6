// Stand-in for the chart library's diagrams (DevExpress.XtraCharts.Diagram, XYDiagram2D, XYDiagram, SimpleDiagram,
// XYDiagramPane): the plotting area with its axes (XY) or the area pies are laid out in (simple).
namespace DevExpress.XtraCharts
{
    public abstract class Diagram : System.ComponentModel.ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class XYDiagramPane
    {
    }

    public abstract class XYDiagram2D : Diagram
    {
        public AxisX AxisX { get; } = new AxisX();

        public AxisY AxisY { get; } = new AxisY();

        public XYDiagramPane DefaultPane { get; } = new XYDiagramPane();

        public SecondaryAxisYCollection SecondaryAxesY { get; } = new SecondaryAxisYCollection();

        /// <summary>Whether the value axis follows only the arguments in view (the stand-in always scales to all data).</summary>
        public DevExpress.Utils.DefaultBoolean DependentAxesYRange { get; set; } = DevExpress.Utils.DefaultBoolean.Default;
    }

    public class XYDiagram : XYDiagram2D
    {
    }

    public class SimpleDiagram : Diagram
    {
    }
}
