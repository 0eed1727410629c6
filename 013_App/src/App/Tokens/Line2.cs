/*
 * Defines the line visual as a CurveBase that passes its point list and owner to the base and is
 * written under the element name held in LineElementName. Its LineDisplay instances differ from
 * the base curve display only in the graphic, since CreateGraphic asks the model scene for a line.
 */
#pragma warning disable 0168
#pragma warning disable 1573
#pragma warning disable 1591
namespace App.Tokens
{
    using System.Collections.Generic;
    using App.Drawing;
    using App.ModelHelper;
    using AgentPopulations;
    using Presentation;

    /// <summary>
    /// Displays a visual as a line.
    /// </summary>
    internal class Line2 : CurveBase
    {
        public Line2(List<AldaLix.Vector3> points, ChangeKind parentObject) : base(points, parentObject)
        {
        }

        public override IDisplayInstance CreateDisplayInstance(IModelScene context, ChangeKind instanceParent, DisplayRole symbolOwner, AldaLix.Vector3 location)
        {
            // Each call creates a new display bound to this visual and to the given scene, owner
            // and location.
            return new LineDisplay(this, context, instanceParent, symbolOwner, location);
        }

        public const string LineElementName = "Line";

        protected override string XmlElementName
        {
            get
            {
                return LineElementName;
            }
        }

        public override string ToString()
        {
            return BitmapFactory.X();
        }

        /// <summary>
        /// Implements an instance of a line visual
        /// </summary>
        private class LineDisplay : CurveBase.CurveDisplayBase
        {
            public LineDisplay(Line2 parent, IModelScene context, ChangeKind parentObject, DisplayRole owner, AldaLix.Vector3 location) : base (parent, context, parentObject, owner, location)
            {
            }

            /// <summary>
            /// The base display calls this to obtain its connector graphic, so only the kind of
            /// graphic changes here.
            /// </summary>
            protected override ILinkConnector CreateGraphic(IModelScene context)
            {
                return context.CreateLine();
            }
        }

    }
}
