/*
 * Shows a single decorator along a long straight line, and makes that decorator the default
 * selection in the property grid instead of the line.
 */
using System.Collections.Generic;
using AldaLix;

namespace Displays
{
    internal class BackdropLine : AgentPopulations.ChangeKind
    {
        private const int LineExtent = 1000;
        private PathDecorator decorator;
        private App.Tokens.Line2 line;

        public BackdropLine(PathDecorator decorator, global::AgentStatistics.ModelContext context)
            : base(null, context)
        {
            this.decorator = decorator;
            // The line runs from -1000 to 1000 along X (2000 units at Y 0 and Z 0), so the
            // decorator appears along that whole stretch.
            this.line = this.AddObject<App.Tokens.Line2>(new App.Tokens.Line2(
            new List<Vector3>()
            {
                new Vector3(-1000.0, 0.0, 0.0),
                new Vector3(1000.0, 0.0, 0.0)
            }, this));
            this.line.Decorator = this.decorator;
        }

        protected override global::PropertyGrid.IGridObject DefaultSelectedObject => this.decorator;
    }
}
