/*
 * Formats labels such as "Q[2,3]" from an element name and its index path; an empty path gives
 * "Q[]".
 */
using App.Model;

namespace App.Support2
{
  internal class IndexedNameFormatter
  {
    public static string BuildIndexedName(StateRunSpace element, uint[] indices)
    {
      string text = element.Name + "[";
      for (int i = 0; i < indices.Length; i++)
      {
        text += indices[i].ToString();
        if (i < indices.Length - 1)
        {
          text += ",";
        }
      }
      text += "]";
      return text;
    }
  }
}
