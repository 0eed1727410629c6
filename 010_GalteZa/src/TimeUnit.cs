/*
 * Time units from hours to weeks; Hours comes first, so it is the zero default.
 */
namespace GalteZa
{
   public enum TimeUnit
   {
      Hours,
      Minutes,
      Seconds,
      Days,
      Weeks
   }
}
