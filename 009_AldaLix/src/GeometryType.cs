/*
 * Lists the primitive kinds a geometry piece can present.
 */
namespace AldaLix
{
   public enum GeometryType
   {
      Triangles,
      Lines,
      LineList
   }
}
