using Dorvetec.DorvetecEnums;
using App.Expressions3;

namespace Dorvetec.Containers
{

/// <summary>
/// One observation of an experiment's statistic summary as a row of the statistic details: the
/// value one replication returned, under the summary's key.
/// </summary>
internal class StatisticsReturnValueDetail : StatisticsReturnValue
{
    public StatisticsReturnValueDetail( ResultKey identifier, int replicationNumber, double value, UnitType unitType, IUnitContext? statisticsCalculationContext )
        : base( identifier, replicationNumber, value, unitType, statisticsCalculationContext )
    {
    }
}

}
