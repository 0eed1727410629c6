/*
 * Keeps a project's data importers in a bindable list and exposes them by index, by name and as
 * IImportDataConnector. CreateImporter builds an importer from a definition ID, gives it a unique
 * name and adds it. The InsertItem and RemoveItem overrides then update the project's groups, and
 * removal also flushes the importer's property values. WriteXml and ReadXml save and restore the
 * whole list under one GridDataImporters element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using AddInContexts;
using App.Facility;
using App.Properties;
using Parsing;
using GalteZa;

namespace App.Support
{
    internal class ImportDataConnectorCollection : BindingList<DataImporter>, IImportDataConnectors, INamedDorvetecCollection<IImportDataConnector>
    {
        private readonly FacilityModel project;
        private const string ElementName = "GridDataImporters";

        public ImportDataConnectorCollection(FacilityModel project)
        {
            this.project = project;
        }

        public DataImporter CreateImporter(Guid definitionId)
        {
            DataImporter importer = new DataImporter(definitionId, project, project.ModelContext);
            // Starts from the definition's name, or Importer when there is no definition.
            // NameValidator then produces a unique variant, checked against ContainsName, which
            // compares names case-sensitively.
            string name = NameValidator.MakeUniqueName(importer.GetDefinition()?.GetName() ?? "Importer", ContainsName);
            importer.Name = name;
            Add(importer);
            return importer;
        }

        public DataImporter A(Guid definitionId) => CreateImporter(definitionId);

        protected override void InsertItem(int index, DataImporter item)
        {
            base.InsertItem(index, item);
            project?.DeleteGroup(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is captured before removal because afterwards the index no longer refers to
            // it.
            DataImporter item = this[index];
            base.RemoveItem(index);
            item.FlushUserPropertyValues();
            project?.RemoveGroup(item);
        }

        IImportDataConnector IDorvetecCollection<IImportDataConnector>.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        public IImportDataConnector this[string name]
        {
            get
            {
                // A null name throws ArgumentNullException, and an empty name throws
                // ArgumentException. Otherwise the first importer whose name matches ignoring case
                // is returned, or null if none matches.
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }
                return this.FirstOrDefault<DataImporter>(importer => string.Compare(importer.Name, name, true) == 0);
            }
        }

        IEnumerator<IImportDataConnector> IEnumerable<IImportDataConnector>.GetEnumerator()
        {
            foreach (DataImporter importer in this)
            {
                yield return importer;
            }
        }

        internal void WriteXml(XmlWriter writer, XmlWriteContext context)
        {
            // Writes nothing when the list is empty, so the element is absent rather than present
            // and empty.
            if (Count > 0)
            {
                writer.WriteStartElement(ElementName);
                foreach (DataImporter importer in Items)
                {
                    importer.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader reader, LoadContext context)
        {
            return XmlHelper.ReadElement(reader, ElementName, null, new XmlHelper.ElementHandler(element =>
            {
                // Each child that reads as a GridDataImporter is added through Add, so InsertItem
                // runs for it as for any new item. Children that are not importers return false.
                DataImporter importer = DataImporter.Read(reader, context, project);
                if (importer != null)
                {
                    Add(importer);
                    return true;
                }
                return false;
            }));
        }

        private bool ContainsName(string name)
        {
            return this.Any<DataImporter>(importer => importer.Name == name);
        }
    }
}
