/*
 * Factory that builds ellipses on a GraphicsGroup from two stored points, drawing its graphic with
 * the display context's line style.
 */
using System.Timers;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using Dorvetec.DorvetecEnums;
using Dorvetec.ReplicationRunner;
using SA = FenroTix;
using Materials;

namespace Materials
{
    internal class DefaultShapeFactory : Charts.rN
    {
        public DefaultShapeFactory(Charts.GraphicsGroup owner)
            : base(owner)
        {
        }

        protected override AddInRegistry.IAddInAccessor CreateRectangle(Display.IDisplayContext graphicsEnv)
        {
            return graphicsEnv.GetLineStyle();
        }

        protected override ReplenishmentPolicies.ChartObject CreateObject(Charts.GraphicsGroup owner)
        {
            // chT[0] and chT[1] become the lower-left and upper-right corners, so chT needs at
            // least two entries.
            return owner.CreateEllipse(this.chT[0], this.chT[1]);
        }
    }
}
