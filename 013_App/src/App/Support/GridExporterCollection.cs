/*
 * Holds the grid data exporters of one facility model as a bindable list, and also exposes them as
 * export data connectors with lookup by index or by case-insensitive name. New exporters get a
 * unique name when created. Every removal also clears the exporter's user values and deletes its
 * facility section. The whole set is written to and read from XML inside one GridDataExporters
 * element.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using GalteZa;

namespace App.Support
{
    internal class GridExporterCollection : BindingList<global::App.Properties.GridDataExporter>, IExportDataConnectors, GalteZa.INamedDorvetecCollection<IExportDataConnector>
    {
        private const string ElementName = "GridDataExporters";

        readonly global::App.Facility.FacilityModel facility;

        public GridExporterCollection(global::App.Facility.FacilityModel project)
        {
            this.facility = project;
        }

        /// <summary>
        /// The name starts from the definition's exporter name, or "Exporter" when there is no
        /// definition, and MakeUniqueName uses NameExists to avoid clashing with names already in
        /// the list.
        /// </summary>
        public global::App.Properties.GridDataExporter CreateExporter(System.Guid uniqueID)
        {
            var returnValue = new global::App.Properties.GridDataExporter(uniqueID, this.facility, this.facility.Context);
            string newName = global::Parsing.NameValidator.MakeUniqueName(returnValue.Definition()?.ExporterName() ?? "Exporter", NameExists);
            returnValue.Name = newName;
            Add(returnValue);
            return returnValue;
        }

        public global::App.Properties.GridDataExporter A(System.Guid uniqueID) => CreateExporter(uniqueID);

        protected override void InsertItem(int index, global::App.Properties.GridDataExporter item)
        {
            base.InsertItem(index, item);
            this.facility?.RemoveSection(item);
        }
        protected override void RemoveItem(int index)
        {
            // The item is read before base.RemoveItem because the index no longer points to it
            // afterwards; when facility is null, only the user values are flushed.
            global::App.Properties.GridDataExporter item = this[index];
            base.RemoveItem(index);
            item.FlushUserPropertyValues();
            this.facility?.DeleteSection(item);
        }

        int GalteZa.IDorvetecCollection<IExportDataConnector>.Count
        {
            get { return this.Count; }
        }

        IExportDataConnector GalteZa.IDorvetecCollection<IExportDataConnector>.this[int index]
        {
            get { return this[index]; }
        }

        IExportDataConnector GalteZa.INamedDorvetecCollection<IExportDataConnector>.this[string name]
        {
            // Null and empty names throw; otherwise this returns the first exporter whose name
            // matches ignoring case, or null if none does.
            get { if (name == null) { throw new System.ArgumentNullException("name"); } if (string.IsNullOrEmpty(name)) { throw new System.ArgumentException("name"); } return this.Items.FirstOrDefault(x => string.Compare(x.Name, name, true) == 0); }
        }

        IEnumerator<IExportDataConnector> IEnumerable<IExportDataConnector>.GetEnumerator()
        {
            foreach (var item in this)
            {
                yield return item;
            }
        }

        internal void WriteExporters(XmlWriter xmlWriter, global::Parsing.XmlWriteContext errorSink)
        {
            // An empty collection writes nothing at all, not even an empty wrapper element.
            if (this.Count > 0)
            {
                xmlWriter.WriteStartElement(ElementName);
                foreach (var exporter in this.Items)
                {
                    exporter.WriteDefinition(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }
        }

        public bool ReadExporters(XmlReader xmlReader, global::AddInContexts.LoadContext errorReporter)
        {
            return global::Parsing.XmlHelper.ReadElement(xmlReader, ElementName, null, xmlReader2 =>
            {
                // Each child element is loaded against this facility, and only exporters that load
                // successfully are added. The callback's return value reports whether that child
                // produced one.
                var createdConnector = global::App.Properties.GridDataExporter.Load(xmlReader, errorReporter, this.facility);
                if (createdConnector != null)
                {
                    this.Add(createdConnector);
                    return true;
                }
                return false;
            });
        }

        bool NameExists(string name)
        {
            return this.Items.Any(x => x.Name == name);
        }
    }
}
