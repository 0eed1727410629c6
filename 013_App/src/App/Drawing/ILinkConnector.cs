/*
 * Drawing element for a link connector line. One call sets its width, style, dash, extrusion and
 * surface settings, and another sets the endpoints of its attached lines.
 */
using System.Collections.Generic;

using App.Expressions;
using App.Model2;
using App.ModelHelper;
using EvlaRex;
using AldaLix;

namespace App.Drawing
{
    internal interface ILinkConnector : ILineVertices, IDrawingElement
    {
        void SetParameters(double width, LineStyle lineStyle, uint dashPattern, IList<Extrusion> extrusions,
            double lineInterval, ElementKind surface, double dashLength, double heightFromFloor, bool lineLoop);
        /// <summary>
        /// Takes a from point and a to point for the start line, then for the end line.
        /// </summary>
        void SetAttachedLines(Vector3 startFrom, Vector3 startTo, Vector3 endFrom, Vector3 endTo);
    }
}
