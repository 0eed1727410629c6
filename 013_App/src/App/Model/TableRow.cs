namespace App.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using AddInContexts;
    using AgentStatistics;
    using Csv;
    using Parsing;

    /// <summary>
    /// One row of property values: an object's property group or a row of a table. It holds one
    /// instance of each definition of its set, in the set's order, and saves them as a Properties
    /// element (only the values that differ from their defaults).
    /// </summary>
    internal sealed partial class TableRow : IEnumerable<PropertyInstance>
    {
        private readonly List<PropertyInstance> values = new List<PropertyInstance>();

        /// <summary>The definitions of this row's values.</summary>
        public PropertyDefinitionSet dvo;

        /// <summary>The object that owns the row (an object instance, a table, an element); a repeat group's row has its group's owner.</summary>
        public object dvn;

        /// <summary>The repeat group the row is one of, or null.</summary>
        public readonly global::App.Properties.RepeatGroup dvO;

        /// <summary>The row's index in its table (0 for an object's property group).</summary>
        public int dvP;

        public TableRow(PropertyDefinitionSet definitions, object owner, object parent, int index)
        {
            dvo = definitions ?? throw new ArgumentNullException(nameof(definitions));
            // A repeat group makes its rows with itself as owner and its own row as parent.
            dvO = owner as global::App.Properties.RepeatGroup;
            dvn = dvO != null ? (parent as TableRow)?.dvn : owner;
            dvP = index;
            foreach (PropertyDefinition definition in definitions)
                values.Add(definition.CreateInstance(this));
        }

        /// <summary>
        /// Makes the row's values anew from another set of definitions (an object that became an
        /// instance of another definition), so no value of a property the set lacks is left. With
        /// keepValues, each new value takes the text of the old value of the same name.
        /// </summary>
        public void Rebuild(PropertyDefinitionSet definitions, bool keepValues)
        {
            List<PropertyInstance> previous = new List<PropertyInstance>(values);
            dvo = definitions ?? throw new ArgumentNullException(nameof(definitions));
            values.Clear();
            foreach (PropertyDefinition definition in definitions)
                values.Add(definition.CreateInstance(this));
            if (keepValues)
            {
                foreach (PropertyInstance value in previous)
                {
                    PropertyInstance target = GetProperty(value.Name);
                    if (target != null)
                        target.HXJ = value.HXJ;
                }
            }
        }

        /// <summary>How values are applied to a row.</summary>
        public enum ApplyMode
        {
            fDA,
            Replace,
            Reset,
            Merge,
        }

        /// <summary>Visits each value of a row.</summary>
        public interface IValueVisitor
        {
            void Visit(PropertyInstance property);
        }

        /// <summary>What changed in a property (its value, its units, its owner's table), as passed to change notifications.</summary>
        public sealed class ChangeKind
        {
            private ChangeKind(string what)
            {
                What = what;
            }

            public string What { get; }

            internal static readonly ChangeKind Value = new ChangeKind("Value");
            internal static readonly ChangeKind Units = new ChangeKind("Units");

            public static ChangeKind ValueChanged() => Value;

            public static ChangeKind UnitsChanged() => Units;

            public override string ToString() => What;
        }

        /// <summary>Raised when a value of the row changes (the value, and what changed).</summary>
        public event Action<PropertyInstance, ChangeKind> PropertyValueChanged;

        public PropertyDefinitionSet DefinitionSet => dvo;

        /// <summary>The repeating property this is a row of; null for an object's own property group.</summary>
        public PropertyDefinition Definition => dvo.dvg;

        public object Owner => dvn;

        public int RowIndex => dvP;

        public int Row => dvP;

        public int Index => dvP;

        public int Count => values.Count;

        public PropertyInstance this[int index] => values[index];

        /// <summary>The value of the property with this name, or null when the row has no such property.</summary>
        public PropertyInstance this[string name] => GetProperty(name);

        public PropertyInstance GetProperty(string name)
        {
            int index = dvo.IndexOf(name);
            return index < 0 || index >= values.Count ? null : values[index];
        }

        /// <summary>Puts a value at a column position (the row's values follow its set's definitions slot for slot).</summary>
        public void Insert(int index, PropertyInstance value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            values.Insert(index, value);
        }

        /// <summary>Takes the value at a column position out of the row.</summary>
        public void RemoveAt(int index)
        {
            values.RemoveAt(index);
        }

        /// <summary>The text of the named property's value, or null when the row has no such property.</summary>
        public LabelValue GetStringValue(string name) => GetProperty(name)?.StringValue;

        /// <summary>Sets the text of the named property's value.</summary>
        public void SetStringValue(string name, LabelValue value)
        {
            PropertyInstance property = GetProperty(name);
            if (property == null)
                throw new KeyNotFoundException();
            property.StringValue = value;
        }

        /// <summary>The text of the named property's value; an ArgumentException when the row has no such property.</summary>
        public string GetValue(string name)
        {
            PropertyInstance property = GetProperty(name);
            if (property == null)
                throw new ArgumentException(null, nameof(name));
            return property.StringValue;
        }

        /// <summary>The default of the named property (its definition's default text), or null when the row has no such property.</summary>
        public object GetDefaultValueFor(string name) => GetProperty(name)?.GetDefinition().DefaultValue;

        public IEnumerable<PropertyInstance> GetValues() => values;

        public IEnumerable<PropertyInstance> GetProperties() => values;

        public IEnumerable<PropertyInstance> GetItems() => values;

        public List<PropertyInstance>.Enumerator GetValuesEnumerator() => values.GetEnumerator();

        public IEnumerable<PropertyInstance> BY() => values;

        public void ForEachValue(Action<PropertyInstance> action)
        {
            foreach (PropertyInstance value in values)
                action(value);
        }

        /// <summary>Shows each value of the row to the visitor, in order.</summary>
        public void A(IValueVisitor visitor) => ForEachValue(visitor.Visit);

        public void Accept(IValueVisitor visitor)
        {
            foreach (PropertyInstance value in values)
                visitor.Visit(value);
        }

        /// <summary>Sets the value of a column; false when the column's property does not take it.</summary>
        public bool SetColumnValue(int columnIndex, object value)
        {
            if (columnIndex < 0 || columnIndex >= values.Count)
                throw new ArgumentOutOfRangeException(nameof(columnIndex), columnIndex, string.Format("The row has {0} columns.", values.Count));
            return values[columnIndex].SetNativeObject(value);
        }

        /// <summary>Tells the row's listeners that a value changed, and with notifyOwner the object that owns the row (a table's rows tell the table).</summary>
        public void RaisePropertyChanged(PropertyInstance property, bool byUser, object source, ChangeKind change, bool notifyOwner)
        {
            PropertyValueChanged?.Invoke(property, change);
            if (notifyOwner)
                (dvn as ObjectInstance)?.PropertyUpdated(property, byUser, source);
        }

        /// <summary>Tells the row's listeners that a value changed, for the change source given.</summary>
        public void A(PropertyInstance property, bool byUser, object source, PropertyInstance.ChangeArgs changeSource, bool notifyOwner)
        {
            RaisePropertyChanged(property, byUser, source, ChangeKind.Value, notifyOwner);
        }

        /// <summary>
        /// Checks each value again now that the row's object has its place in a model (added,
        /// registered, given a new rule or restored), so what the values refer to is found again.
        /// </summary>
        public void Bz()
        {
            foreach (PropertyInstance value in values)
                value.CompileValue();
        }

        /// <summary>The model's own object's row checks its values once the object is made.</summary>
        public void Initialize() => Bz();

        /// <summary>
        /// The values' saved texts by property name, taken before the row is replaced; RestoreValueTexts(token)
        /// gives them to the same-named properties of the new row.
        /// </summary>
        public object SaveValueTexts()
        {
            Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInstance value in values)
                texts[value.Name] = value.GetCultureInvariantStringValue();
            return texts;
        }

        /// <summary>Sets each value whose property name the token of SaveValueTexts() holds to the text it held.</summary>
        public void RestoreValueTexts(object token)
        {
            if (!(token is Dictionary<string, string> texts))
                return;
            foreach (PropertyInstance value in values)
            {
                if (texts.TryGetValue(value.Name, out string text))
                    value.SetCultureInvariantStringValue(text, PropertyInstance.ChangeArgs.A());
            }
        }

        /// <summary>Tells the row's listeners that each of its values changed (after values were set together).</summary>
        public void NotifyValuesChanged()
        {
            foreach (PropertyInstance value in values)
                RaisePropertyChanged(value, false, null, ChangeKind.Value, true);
        }

        /// <summary>The first value (in column order) that does not compile, with its message; null when all compile.</summary>
        public Tuple<PropertyInstance, string> FindFirstError()
        {
            foreach (PropertyInstance value in values)
            {
                string error = value.CompileValue();
                if (error != null)
                    return Tuple.Create(value, error);
            }
            return null;
        }

        /// <summary>Writes the row's Properties element: one Property element per value that is to be saved.</summary>
        public void C(XmlWriter writer, XmlWriteContext context)
        {
            writer.WriteStartElement("Properties");
            HashSet<string> writtenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInstance value in values)
            {
                if (value.ShouldWriteOutToXMLUnder(dvo, context))
                    value.WriteToXml(writer, context, writtenNames);
            }
            writer.WriteEndElement();
        }

        public void WriteXml(XmlWriter writer, XmlWriteContext context) => C(writer, context);

        /// <summary>
        /// Reads a Properties element into the row when the reader is on one (and moves past it);
        /// returns false, consuming nothing, for any other element. A saved property that the row
        /// does not have is reported to the load context and skipped.
        /// </summary>
        public bool ReadXml(XmlReader reader, LoadContext context)
        {
            if (reader.NodeType != XmlNodeType.Element || !NameComparer.AreEqual(reader.Name, "Properties"))
                return false;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                string name = reader.GetAttribute("Name");
                PropertyInstance property = NameComparer.AreEqual(reader.Name, "Property") ? GetProperty(name) : null;
                if (property == null)
                {
                    context?.AddWarning(string.Format("The saved property '{0}' is not a property of this row; its value is ignored.", name ?? reader.Name), dvn);
                    reader.Skip();
                    continue;
                }
                property.ReadFromXml(reader, context);
            }
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.Read();
            return true;
        }

        public IEnumerator<PropertyInstance> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
