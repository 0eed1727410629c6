using App.Drawing;
using App.Expressions;

using Displays;

namespace App.ModelHelper
{
    /// <summary>
    /// Holds either a two-text or a four-text reference; the texts of the other form stay null.
    /// </summary>
    internal class AssetReference
    {
        private readonly string primaryText;
        private readonly string secondaryText;
        private readonly string tertiaryText;
        private readonly string quaternaryText;
        private readonly string quinaryText;

        public AssetReference(string primaryText, string secondaryText)
        {
            this.primaryText = primaryText;
            this.secondaryText = secondaryText;
            tertiaryText = null;
            quaternaryText = null;
        }

        public AssetReference(string primaryText, string tertiaryText, string quaternaryText, string quinaryText)
        {
            this.primaryText = primaryText;
            secondaryText = null;
            this.tertiaryText = tertiaryText;
            this.quaternaryText = quaternaryText;
            this.quinaryText = quinaryText;
        }

        public string GetPrimaryText()
        {
            return primaryText;
        }

        public string GetSecondaryText()
        {
            return secondaryText;
        }

        public string GetTertiaryText()
        {
            return tertiaryText;
        }

        public string GetQuaternaryText()
        {
            return quaternaryText;
        }

        public string GetQuinaryText()
        {
            return quinaryText;
        }
    }

    /// <summary>
    /// Collects points interactively and turns them into a closed curve in the given container.
    /// </summary>
    internal class ClosedCurveFactory : PointCollector3<GraphicsContainer>
    {
        public ClosedCurveFactory(GraphicsContainer graphic) : base(graphic)
        {
        }

        public override ILineStyled CreatePolygonObject(IModelScene ry)
        {
            return ry.CreateClosedCurve();
        }

        public override IDisplayContainer CreateObject(GraphicsContainer graphic)
        {
            // Uses the points gathered so far; the preview graphic comes from CreatePolygonObject.
            return graphic.CreateClosedCurve(collectedPoints);
        }
    }

    /// <summary>
    /// Counterpart of ClosedCurveFactory for open curves.
    /// </summary>
    internal class CurveFactory : zs<GraphicsContainer>
    {
        public CurveFactory(GraphicsContainer graphic) : base(graphic)
        {
        }

        public override ILinkConnector CreateLineObject(IModelScene runSpace)
        {
            return runSpace.CreateCurve();
        }

        public override CurveBase CreateObject(GraphicsContainer graphic)
        {
            return graphic.CreateCurve(EIM);
        }
    }
}
