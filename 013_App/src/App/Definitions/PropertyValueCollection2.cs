using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using GalteZa;
using GalteZa.Extensions;

namespace App.Definitions
{
    #region LayeredPropertyValues
    /// <summary>
    /// Read-only view of two stores as seen from one scenario: a name stored in the first store
    /// (the configuration's values) is read from there, any other name from the second (the user
    /// values beneath it). Either store may be missing. Only lookup by name and enumeration are
    /// supported.
    /// </summary>
    internal class PropertyValueCollection2 : INamedDorvetecCollection<IAddInPropertyValue>
    {
        #region Construction

        private readonly PropertyValueStore _values;
        private readonly PropertyValueStore _fallback;
        private readonly ObjectInstance _scenario;

        public PropertyValueCollection2(PropertyValueStore values, PropertyValueStore fallback, ObjectInstance scenario)
        {
            _values = values;
            _fallback = fallback;
            _scenario = scenario;
        }

        public ObjectInstance Scenario => _scenario;

        /// <summary>
        /// A name in neither store gives null.
        /// </summary>
        public IAddInPropertyValue this[string name] => _values?.FindValue(name, Scenario) ?? _fallback?.FindValue(name, Scenario);

        public IAddInPropertyValue this[int index] => throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");

        /// <summary>
        /// Each name counts once, even when both stores hold it.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                using (IEnumerator<IAddInPropertyValue> values = GetEnumerator())
                {
                    while (values.MoveNext())
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// The first store's values come first; the second's follow for the names the first lacks.
        /// </summary>
        public IEnumerator<IAddInPropertyValue> GetEnumerator()
        {
            if (_values != null)
            {
                using (IEnumerator<IAddInPropertyValue> values = _values.EnumerateValues(Scenario))
                {
                    while (values.MoveNext())
                    {
                        yield return values.Current;
                    }
                }
            }

            if (_fallback != null)
            {
                using (IEnumerator<IAddInPropertyValue> values = _fallback.EnumerateValues(Scenario))
                {
                    while (values.MoveNext())
                    {
                        if (_values == null || !_values.GetValues().ContainsKey(values.Current.Name))
                        {
                            yield return values.Current;
                        }
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
    #endregion
}
