/*
 * Defines a polygon graphic from a list of 3D points and its graphics container, and produces
 * display instances that draw it as a polygon on a scene. The base classes hold the points and
 * shared display behavior; this type only supplies the XML element name, the display instance
 * class and the shape created for drawing.
 */
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using AldaLix;
using Displays;
using AgentPopulations;
using App.Drawing;
using App.Expressions;
using App.ModelHelper;
using Presentation;

namespace App.Tokens
{
    internal class PolygonDefinition : GraphicDefinitionBase
    {
        /// <summary>
        /// The name of the xml element used to write/read the body of this asset.
        /// </summary>
        public const string PolygonTypeName = "Polygon";
        public PolygonDefinition(List<Vector3> points, GraphicsContainer polygonModel) : base(points, polygonModel) { }

        public override IDisplayInstance CreateDisplayInstance(IModelScene display, ChangeKind pathModel, DisplayRole parent, Vector3 position)
        {
            return new PolygonDisplayInstance(this, display, pathModel, position);
        }

        protected override string XmlElementName => PolygonTypeName;
        public override string ToString()
        {
            return BitmapFactory.aa();
        }

        private class PolygonDisplayInstance : GraphicDisplayInstanceBase
        {
            public PolygonDisplayInstance(PolygonDefinition spline, IModelScene display, ChangeKind model, Vector3 position) : base(spline, display, model, position) { }
            /// <summary>
            /// Each display instance gets a fresh polygon graphic from the scene it is shown in.
            /// </summary>
            protected override ILineStyled CreateGraphic(IModelScene display) => display.CreatePolygon();
        }
    }
}
