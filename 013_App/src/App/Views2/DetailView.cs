/*
 * Adds nothing to ChangeoverMatrixViewBase except a fixed ViewType of 8; all three constructor
 * arguments go straight to the base.
 */
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
namespace App.Views2
{
    internal class DetailView : App.Containers.ChangeoverMatrixViewBase
    {
        public DetailView(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner, App.Gauges.ViewHostBase host) : base(controller, runner, host) { }
        public override int ViewType => 8;
    }
}
