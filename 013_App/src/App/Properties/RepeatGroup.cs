namespace App.Properties
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using AddInContexts;
    using App.Model;
    using Csv;
    using Parsing;

    /// <summary>
    /// A property whose value is a list of rows (a repeat group): each row holds one value of each
    /// child definition. The rows are saved inside the property's element, each as a Row element
    /// holding its Properties.
    /// </summary>
    internal partial class RepeatGroup : PropertyInstance, GalteZa.IRepeatingProperty
    {
        private readonly PropertyDefinitionSet childDefinitions;
        private readonly RowCollection rows;

        public RepeatGroup(PropertyDefinition definition, TableRow row, PropertyDefinitionSet childDefinitions)
            : base(definition, row)
        {
            this.childDefinitions = childDefinitions ?? throw new ArgumentNullException(nameof(childDefinitions));
            rows = new RowCollection(this);
            rows.AddingNew += OnAddingNew;
            rows.ListChanged += OnRowsChanged;
        }

        /// <summary>The definitions of each row's values (the group's columns).</summary>
        public PropertyDefinitionSet ChildDefinitions => childDefinitions;

        /// <summary>
        /// The rows, in order. Bound grids add rows through AddNew and follow ListChanged; every
        /// change of the rows renumbers them and tells the owning row.
        /// </summary>
        public RowCollection Rows => rows;

        GalteZa.IRows GalteZa.IRepeatingProperty.Rows => rows;

        GalteZa.IProperties GalteZa.IRepeatingProperty.AddRow() => AddRow();

        void GalteZa.IRepeatingProperty.RemoveRow(int index) => RemoveRowAt(index);

        public RowCollection HXN => Rows;

        public RowCollection fdk => Rows;

        /// <summary>The rows themselves, for callers that empty the group before applying saved rows.</summary>
        public RowCollection Items => rows;

        public IBindingList ListData => rows;

        public PropertyDefinition Definition => GetDefinition();

        public int GetRowCount() => rows.Count;

        /// <summary>Adds a row at the end (its values start at their defaults) and returns it.</summary>
        public TableRow AddRow()
        {
            return InsertRow(rows.Count);
        }

        /// <summary>Where a row is added: GUY at the end of the group.</summary>
        public enum RowPosition
        {
            GUY,
        }

        /// <summary>Adds a row where the position says (GUY: at the end) and returns it.</summary>
        public TableRow A(RowPosition position)
        {
            return AddRow();
        }

        public TableRow InsertRow(int index)
        {
            if (index < 0 || index > rows.Count)
                throw new ArgumentOutOfRangeException(nameof(index), index, string.Format("The repeat group '{0}' has {1} rows.", Name, rows.Count));
            var added = new TableRow(childDefinitions, this, GetRow(), index);
            rows.Insert(index, added);
            return added;
        }

        /// <summary>Puts a row of the group back at the index (the undo of its removal).</summary>
        public void A(int index, TableRow row)
        {
            rows.Insert(index, row);
        }

        /// <summary>
        /// Replaces the rows with one row per first index of the table, each row's values (in
        /// column order) taking the texts of the table's second index.
        /// </summary>
        public void A(string[,] values)
        {
            while (rows.Count > 0)
                RemoveRowAt(rows.Count - 1);
            for (int i = 0, count = values.GetLength(0); i < count; i++)
            {
                TableRow added = AddRow();
                for (int j = 0, columns = Math.Min(values.GetLength(1), added.Count); j < columns; j++)
                    added[j].StringValue = values[i, j];
            }
        }

        /// <summary>Puts a row of the group back at the end (the redo of its adding).</summary>
        public void a(TableRow row)
        {
            rows.Add(row);
        }

        public void RemoveRowAt(int index)
        {
            if (index < 0 || index >= rows.Count)
                throw new ArgumentOutOfRangeException(nameof(index), index, string.Format("The repeat group '{0}' has {1} rows.", Name, rows.Count));
            foreach (PropertyInstance value in rows[index])
                value.DestroyInstance();
            rows.RemoveAt(index);
        }

        /// <summary>Removes the row (one of the group's own) as RemoveRowAt does at its index.</summary>
        public void B(TableRow row)
        {
            RemoveRowAt(rows.IndexOf(row));
        }

        /// <summary>Exchanges two rows (each takes the other's index).</summary>
        public void SwapRows(int index1, int index2)
        {
            TableRow first = rows[index1];
            rows[index1] = rows[index2];
            rows[index2] = first;
            Renumber(Math.Min(index1, index2));
            GetRow()?.RaisePropertyChanged(this, true, null, TableRow.ChangeKind.Value, true);
        }

        /// <summary>The index of the row a bound grid may still be adding through AddNew (the last row), for EndEdit.</summary>
        public int GetEditState() => rows.Count - 1;

        /// <summary>Commits the row a bound grid added through AddNew at the index, so a later CancelNew keeps it.</summary>
        public void EndEdit(int index) => rows.EndNew(index);

        /// <summary>The row at the index, or null when the group has no such row.</summary>
        public TableRow FindRow(int index) => index >= 0 && index < rows.Count ? rows[index] : null;

        /// <summary>The group's first row, or null when it has none.</summary>
        public TableRow GetFirstRow() => FindRow(0);

        /// <summary>The text of the group's value: its row count.</summary>
        public override string ValueText => rows.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>A group with rows is saved even though its own text is the default.</summary>
        public override bool ShouldWriteOutToXMLUnder(PropertyDefinitionSet definitions, XmlWriteContext context)
        {
            return rows.Count > 0 || base.ShouldWriteOutToXMLUnder(definitions, context);
        }

        /// <summary>The first row value (row by row, in column order) that does not compile, with its message.</summary>
        public override string CompileValue()
        {
            string own = base.CompileValue();
            if (own != null)
                return own;
            foreach (TableRow groupRow in rows)
            {
                Tuple<PropertyInstance, string> error = groupRow.FindFirstError();
                if (error != null)
                    return string.Format("{0}[{1}]: {2}", Name, groupRow.dvP + 1, error.Item2);
            }
            return null;
        }

        public override void DestroyInstance()
        {
            foreach (TableRow groupRow in rows)
            {
                foreach (PropertyInstance value in groupRow)
                    value.DestroyInstance();
            }
            rows.Clear();
        }

        protected override XmlBodyHandler CreateXMLBodyHandler(LoadContext loader)
        {
            return new RowsBodyHandler(this);
        }

        private void OnAddingNew(object sender, AddingNewEventArgs e)
        {
            e.NewObject = new TableRow(childDefinitions, this, GetRow(), rows.Count);
        }

        /// <summary>
        /// A row added, removed or moved renumbers the rows from the first one changed and tells
        /// the owning row; a reset (the rows cleared) only renumbers.
        /// </summary>
        private void OnRowsChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                    Renumber(e.NewIndex);
                    break;
                case ListChangedType.ItemMoved:
                    Renumber(Math.Min(e.OldIndex, e.NewIndex));
                    break;
                case ListChangedType.Reset:
                    Renumber(0);
                    return;
                default:
                    return;
            }
            GetRow()?.RaisePropertyChanged(this, true, null, TableRow.ChangeKind.Value, true);
        }

        private void Renumber(int from)
        {
            for (int i = from; i < rows.Count; i++)
                rows[i].dvP = i;
        }

        /// <summary>Saves each row as a Row element with its Properties, and reads them back in order.</summary>
        private sealed class RowsBodyHandler : XmlBodyHandler
        {
            private readonly RepeatGroup owner;
            private bool cleared;

            public RowsBodyHandler(RepeatGroup owner)
            {
                this.owner = owner;
            }

            public void WriteBodyToXML(XmlWriter writer, XmlWriteContext context)
            {
                foreach (TableRow groupRow in owner.rows)
                {
                    writer.WriteStartElement("Row");
                    groupRow.C(writer, context);
                    writer.WriteEndElement();
                }
            }

            public bool ReadBodyFromXML(XmlReader reader, LoadContext loader)
            {
                if (!NameComparer.AreEqual(reader.Name, "Row"))
                    return false;
                if (!cleared)
                {
                    // The saved rows replace the rows the group had.
                    owner.rows.Clear();
                    cleared = true;
                }
                TableRow added = owner.AddRow();
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return true;
                }
                int depth = reader.Depth;
                reader.Read();
                while (!reader.EOF && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && added.ReadXml(reader, loader))
                        continue;
                    if (reader.NodeType == XmlNodeType.Element)
                        reader.Skip();
                    else
                        reader.Read();
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.Read();
                return true;
            }
        }
    }
}
