/*
 * Open-curve counterpart of ClosedCurve, saved under the "Curve" element. It reports itself as
 * curved to CurveBase and builds displays through CurveDisplayBase, whose only override here
 * creates a curve graphic in the scene.
 */
using System.Collections.Generic;

using AldaLix;

using AgentPopulations;

using App.Drawing;
using App.ModelHelper;

using Displays;

using Presentation;

namespace App.Tokens
{
    internal class Curve : CurveBase
    {
        public const string CurveElementName = "Curve";

        public Curve(List<Vector3> points, GraphicsContainer container) : base(points, container)
        {
        }

        /// <summary>
        /// A constant true; it is the only behavior flag this subclass sets, and everything else
        /// comes from CurveBase.
        /// </summary>
        protected override bool IsCurved
        {
            get
            {
                return true;
            }
        }

        public override IDisplayInstance CreateDisplayInstance(IModelScene runSpace, ChangeKind changeKind, DisplayRole displayRole, Vector3 scale)
        {
            // Unlike ClosedCurve, the display role is passed on to the display base.
            return new CurveDisplay(this, runSpace, changeKind, displayRole, scale);
        }

        protected override string XmlElementName
        {
            get
            {
                return CurveElementName;
            }
        }

        public override string ToString()
        {
            // The display text comes from BitmapFactory.L.
            return BitmapFactory.L();
        }

        private class CurveDisplay : CurveBase.CurveDisplayBase
        {
            public CurveDisplay(Curve model, IModelScene runSpace, ChangeKind changeKind, DisplayRole displayRole, Vector3 scale) : base(model, runSpace, changeKind, displayRole, scale)
            {
            }

            protected override ILinkConnector CreateGraphic(IModelScene runSpace)
            {
                // Called through CurveDisplayBase to get the scene graphic for each display
                // instance.
                return runSpace.CreateCurve();
            }
        }
    }
}
