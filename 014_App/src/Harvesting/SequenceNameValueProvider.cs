/*
 * Supplies the choices for a sequence property. Container data tables whose bU().BA() is not -1
 * come first, sorted, followed by the sorted names that container.A returns for SequenceProperty
 * items, with nullEntry first when given.
 */
using App.Validation;
using Shapes;
using Elements;
using x;
using System.Collections.Generic;
using Factories;
using SequenceProperties;

namespace Harvesting
{
    internal class SequenceNameValueProvider : IValueLookup
    {
        private string nullEntry;

        public SequenceNameValueProvider(string nullEntry)
        {
            this.nullEntry = nullEntry;
        }

        public string[] GetValuesUnder(ElementContainer container)
        {
            // A null container gives null rather than an empty list.
            if (container == null)
                return null;

            var names = new List<string>();
            foreach (DataTable table
                     in container.CX())
            {
                if (table.bU().BA() != -1)
                    names.Add(table.Name);
            }

            names.Sort();

            var sequences =
                new List<string>(container.A(
                    _ => _ is SequenceProperty));
            sequences.Sort();

            // The two groups are sorted separately, so table names always precede sequence names.
            names.AddRange(sequences);
            if (nullEntry != null)
                names.Insert(0, nullEntry);
            return names.ToArray();
        }
    }
}
