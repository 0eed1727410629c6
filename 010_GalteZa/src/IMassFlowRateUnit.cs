/*
 * Unit setting for mass flow rate, built from a mass unit and a time unit.
 */
namespace GalteZa
{
    public interface IMassFlowRateUnit : IUnitBase
    {
        MassUnit Mass { get; set; }

        TimeUnit Time { get; set; }
    }
}
