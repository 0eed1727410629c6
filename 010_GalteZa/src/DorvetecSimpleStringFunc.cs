/*
 * Delegate type that takes an element as an object and returns a string.
 */
namespace GalteZa
{
  public delegate string DorvetecSimpleStringFunc(object element);
}
