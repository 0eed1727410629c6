/*
 * Adds nothing to ScheduleDataViewBase except a fixed ViewType of 77; all three constructor
 * arguments go straight to the base.
 */
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
namespace App.Views2
{
    internal class ListView2 : App.Containers.ScheduleDataViewBase
    {
        public ListView2(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner, App.Gauges.ViewHostBase host) : base(controller, runner, host) { }
        public override int ViewType => 77;
    }
}
