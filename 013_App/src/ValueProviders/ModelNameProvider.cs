/*
 * Lists the names of the FacilityModel objects that ListOfAll returns from HWG.bd(). It skips the
 * runtime's own facility model, keeps each name once and sorts them, then appends the optional
 * null string after the sorted names.
 */
using App.Expressions2;
using App.Facility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValueProviders
{
    internal class ModelNameProvider : IValueSource
    {
        private string str = "";

        public ModelNameProvider(string str)
        {
            this.str = str;
        }

        public string[] GetValuesUnder(FacilityModel model)
        {
            if (model == null)
            {
                return null;
            }
            List<string> results = new List<string>();

            // A null from bd() or from ListOfAll leaves the list empty instead of throwing.
            IEnumerable<FacilityModel> combinedList = model.Runtime.HWG.bd()?.ListOfAll<FacilityModel>(false, false)?.ToList();
            foreach (var item in combinedList ?? Enumerable.Empty<FacilityModel>())
            {
                AddName(results, item, model);
            }
            results.Sort();
            if (str != null)
            {
                results.Add(str);
            }
            return results.ToArray();
        }

        private static void AddName(List<string> results, FacilityModel item, FacilityModel model)
        {
            if (item != model.Runtime.GetFacilityModel())
            {
                string v = item.Name;
                // Contains keeps each name once even when several models share it.
                if (!results.Contains(v))
                {
                    results.Add(v);
                }
            }
        }
    }
}
