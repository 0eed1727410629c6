/*
 * Extends plot options with a scenario order set from an array of names, plus paired calls that
 * open and close a rapid update.
 */
using App.ViewStates;

namespace App.Adapters2
{
    internal interface IScenarioOrder : App.ViewStates.IPlotOptions
    {
        void BeginRapidUpdate();
        void EndRapidUpdate();
        void SetScenarioOrder(string[] names);
    }
}
