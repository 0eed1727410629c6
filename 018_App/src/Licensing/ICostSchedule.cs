/*
 * Schedule spanning Start to End that yields a value and a cost multiplier, each evaluated against
 * a token run context and an associated object run space.
 */
using System;

namespace Licensing
{
    internal interface ICostSchedule
    {
        DateTime Start { get; }

        DateTime End { get; }

        double GetValue(ReplicationResolution.IObjectRunContext tokenRunSpace, global::App.Facility.ObjectRunSpace associatedObject);

        double GetCostMultiplier(ReplicationResolution.IObjectRunContext tokenRunSpace, global::App.Facility.ObjectRunSpace associatedObject);
    }
}
