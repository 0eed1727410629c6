/*
 * A table state value, readable both as its interactive value and as its plan value.
 */
namespace GalteZa
{
   public interface ITableStateValue
    {
      object InteractiveValue { get;}
      object PlanValue { get;}
    }
}
