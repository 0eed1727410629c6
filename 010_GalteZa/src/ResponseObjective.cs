/*
 * Goal for a response: none, minimize or maximize; None is the zero default.
 */
namespace GalteZa
{
   public enum ResponseObjective
   {
      None,
      Minimize,
      Maximize
   }
}
