namespace App.Model
{
    using System;
    using App.Bindings;

    /// <summary>
    /// The rest of TableRow: the object instance that owns it, and its lookups of a value by a
    /// test, which take the lookup's mode and pass it on (a row holds one value per definition,
    /// so every mode looks at the same values).
    /// </summary>
    internal sealed partial class TableRow
    {
        /// <summary>The object instance that owns the row, or null when a table or an element owns it.</summary>
        public ObjectInstance Instance => dvn as ObjectInstance;

        /// <summary>The first value (in column order) that passes the test, or null when none does.</summary>
        public PropertyInstance A(Predicate<PropertyInstance> match, RuleOrigin origin)
        {
            foreach (PropertyInstance value in values)
            {
                if (match(value))
                    return value;
            }
            return null;
        }

        public PropertyInstance Find(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        public PropertyInstance FindProperty(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        public PropertyInstance GetProperty(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        public PropertyInstance BindToPropertyInstance(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);
    }
}
