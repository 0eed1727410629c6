/*
 * A polygon shape whose points are replaced, before use, by the smoothed list returned from a new
 * CurveSmoother built with true.
 */
namespace AgentModel
{
    using App;
    using App.ChartHosting;
    using App.Elements2;
    using AldaLix;
    using System.Collections.Generic;

    class PointTransformControl : PolygonShape
    {
        public PointTransformControl(SceneDisplay display)
            : base(display) { }

        protected override IList<Vector3> TransformPoints(IList<Vector3> Points)
        {
            return new CurveSmoother(true).Smooth(Points);
        }
    }
}
