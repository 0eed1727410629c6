using System;
using App.Model;
using GalteZa;
using GalteZa.Extensions;

namespace Targets
{
    /// <summary>
    /// A setting chosen from a list: the values the add-in gave, or, when it handles GetValues, the
    /// values its handler sets from the other settings.
    /// </summary>
    internal class ListSchemaProperty : PropertyDefinition, IListAddInProperty
    {
        private readonly string[] values;
        private EventHandler<ListAddInPropertyGetValuesEventArgs> getValues;

        public ListSchemaProperty(string name, string[] values) : base(name)
        {
            this.values = values ?? new string[0];
        }

        string IAddInProperty.DefaultValue
        {
            get => DefaultString;
            set => DefaultString = value;
        }

        event EventHandler<ListAddInPropertyGetValuesEventArgs> IListAddInProperty.GetValues
        {
            add => getValues += value;
            remove => getValues -= value;
        }

        /// <summary>
        /// Asked again on every request, since a handler's values may depend on the other settings;
        /// a handler that sets no values gives the fixed ones.
        /// </summary>
        public string[] GetValues(INamedDorvetecCollection<IAddInPropertyValue> otherProperties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache, IFileServices fileServices)
        {
            EventHandler<ListAddInPropertyGetValuesEventArgs> handler = getValues;
            if (handler == null)
            {
                return values;
            }
            ListAddInPropertyGetValuesEventArgs args = new ListAddInPropertyGetValuesEventArgs(hierarchicalProperties, otherProperties, fileServices, cache);
            handler(this, args);
            return args.Values ?? values;
        }

        public string[] A(INamedDorvetecCollection<IAddInPropertyValue> otherProperties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache, IFileServices fileServices)
        {
            return GetValues(otherProperties, hierarchicalProperties, cache, fileServices);
        }
    }
}
