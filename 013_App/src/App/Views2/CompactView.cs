/*
 * Specialises ChangeoverMatrixViewBase only by reporting a fixed ViewType of 76, passing
 * controller, runner and host unchanged to the base constructor.
 */
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
namespace App.Views2
{
    internal class CompactView : App.Containers.ChangeoverMatrixViewBase
    {
        public CompactView(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner, App.Gauges.ViewHostBase host) : base(controller, runner, host) { }
        public override int ViewType => 76;
    }
}
