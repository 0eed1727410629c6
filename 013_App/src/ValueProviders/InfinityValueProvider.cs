/*
 * Supplies a value list that holds just the entry Infinity when the constructor flag is set and is
 * empty otherwise, the same for any facility passed in.
 */
using global::App.Facility;
using global::App.Expressions2;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Collections.Generic;
using System.Linq;
namespace ValueProviders
{
  internal class InfinityValueProvider : IValueSource
  {
    private bool includeInfinity;

    public InfinityValueProvider(bool aa)
    {
      this.includeInfinity = aa;
    }

    public string[] GetValuesUnder(FacilityModel aa)
    {
      List<string> list = new List<string>();
      if (this.includeInfinity)
      {
        list.Insert(0, "Infinity");
      }

      return list.ToArray();
    }
  }
}
