/*
 * Graphic definition for a closed curve, saved under the "ClosedCurve" element. Its private
 * display class only supplies a closed-curve graphic from the scene and leaves the rest to
 * GraphicDefinitionBase's display base.
 */
using System.Collections.Generic;

using AldaLix;

using AgentPopulations;

using App.Drawing;
using App.Expressions;
using App.ModelHelper;

using Displays;

using Presentation;

namespace App.Tokens
{
    internal class ClosedCurve : GraphicDefinitionBase
	{
        public const string ClosedCurveElementName = "ClosedCurve";

        public ClosedCurve(List<Vector3> points, GraphicsContainer container) : base(points, container)
        {
        }

        public override IDisplayInstance CreateDisplayInstance(IModelScene runSpace, ChangeKind changeKind, DisplayRole displayRole, Vector3 scale)
        {
            // Arguments are passed by name; displayRole is not forwarded because this display
            // takes no role.
            return new ClosedCurveDisplay(model: this, runSpace: runSpace, changeKind: changeKind, scale: scale);
        }

        protected override string XmlElementName
        {
            get
            {
                return ClosedCurveElementName;
            }
        }

        public override string ToString()
        {
            // The display text comes from BitmapFactory.J.
            return BitmapFactory.J();
        }

        private class ClosedCurveDisplay : GraphicDefinitionBase.GraphicDisplayInstanceBase
        {
            public ClosedCurveDisplay(ClosedCurve model, IModelScene runSpace, ChangeKind changeKind, Vector3 scale) : base(model, runSpace, changeKind, scale)
            {
            }

            protected override ILineStyled CreateGraphic(IModelScene runSpace)
            {
                // Called through the display base to get the scene graphic for this instance.
                return runSpace.CreateClosedCurve();
            }
        }
    }
}
