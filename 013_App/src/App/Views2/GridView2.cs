/*
 * Specialises ScheduleDataViewBase only by reporting a fixed ViewType of 6, passing controller,
 * runner and host unchanged to the base.
 */
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
namespace App.Views2
{
    internal class GridView2 : App.Containers.ScheduleDataViewBase
    {
        public GridView2(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner, App.Gauges.ViewHostBase host) : base(controller, runner, host) { }
        public override int ViewType => 6;
    }
}
