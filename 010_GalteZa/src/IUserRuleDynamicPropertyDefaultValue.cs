/*
 * A name paired with a default value string; both are settable.
 */
namespace GalteZa
{
   public interface IUserRuleDynamicPropertyDefaultValue
   {
      string Name { get; set; }
      string Value { get; set; }
   }
}
