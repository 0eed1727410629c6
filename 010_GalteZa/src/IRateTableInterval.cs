/*
 * One interval of a rate table, holding a settable rate.
 */
namespace GalteZa
{
  public interface IRateTableInterval
  {    
    double Rate { get; set; }
  }
}
