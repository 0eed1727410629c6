/*
 * Builds the names offered as choices from a FacilityModel, in four separately sorted blocks:
 * table names, repeating property names, TableProperty element names and SequenceDefinition
 * element names. The given null value goes first when it is non-null.
 */
using System.Collections.Generic;
using App.Expressions2;
using App.Facility;
using App.Properties;
using App.Tables;

namespace Targets
{
    internal class TableValueProvider : IValueSource
    {
        private readonly string nullValue;

        public TableValueProvider(string nullValue)
        {
            this.nullValue = nullValue;
        }

        /// <summary>
        /// Returns null for a null model. Because each block is sorted on its own, tables B and A
        /// followed by repeat group C give A, B, C. A name found in two blocks appears twice.
        /// </summary>
        public string[] GetValuesUnder(FacilityModel model)
        {
            if (model == null)
                return null;

            var values = new List<string>();
            foreach (Table2 table in model.GetTables())
                values.Add(table.Name);
            values.Sort();

            var repeatGroupNames = new List<string>();
            using (var enumerator = model.Bw().a())
            {
                while (enumerator.MoveNext())
                {
                    var property = enumerator.Current;
                    if (property is RepeatingPropertyDefinition)
                        repeatGroupNames.Add(property.Name);
                }
            }
            repeatGroupNames.Sort();
            values.AddRange(repeatGroupNames);

            var names = new List<string>(model.GetElementNames(property => property is TableProperty));
            names.Sort();
            values.AddRange(names);

            names = new List<string>(model.GetElementNames(property => property is SequenceDefinition));
            names.Sort();
            values.AddRange(names);

            if (nullValue != null)
                values.Insert(0, nullValue);
            return values.ToArray();
        }
    }
}
