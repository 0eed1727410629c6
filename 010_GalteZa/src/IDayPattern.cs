/*
 * Named day pattern with a description that exposes its work periods.
 */
namespace GalteZa
{
    public interface IDayPattern
    {
        string Name { get; set; }
        string Description { get; set; }
        IWorkPeriods WorkPeriods { get; }
    }
}
