using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using AddInRegistry;
using App.Commands;
using App.EditHelpers;
using App.Facility;
using App.Memory;
using App.Support2;
using App.Model;
using Commands;
using Dorvetec;
using PropertyGrid;
using AutoCompleteProviders;
using Parsing;

namespace App.ListViews
{
    /// <summary>
    /// List view of a model's rate tables; adding a rate table goes through the project's undo
    /// manager.
    /// </summary>
    internal class RateTableSource : ListViewBase<IItemDescriptor>
    {
        public readonly BindingList<IItemDescriptor> Items;

        private readonly FacilityModel facility;

        protected override IBindingList ListViewItemsCore => Items;

        public RateTableSource(ProjectController parent, ExperimentRunner project)
            : base(parent)
        {
            facility = project.GetFacilityModel();
            Items = new DescriptorBindingList(parent, facility, new IBindingList[] { facility.GetRateTables() });
        }

        protected override PropertyGridContext ObjectSelectionContext => facility;

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Adds a rate table with a name not yet used in the model.
        /// </summary>
        public void AddRateTable()
        {
            GetController().GetProjectContext().HUX.Execute(new AddRateTableCommand(facility, new RateTable(facility.GetUniqueName("RateTable"))));
        }

        public void AddItem() => AddRateTable();

        /// <summary>
        /// Cut is offered for a selected rate table of this model, which cut removes.
        /// </summary>
        public bool l()
        {
            return GetSelectedItem()?.Item is RateTable table && table.GetOwner() == facility;
        }

        /// <summary>
        /// Copy is offered for any selected rate table.
        /// </summary>
        public bool M()
        {
            return GetSelectedItem()?.Item is RateTable;
        }

        /// <summary>
        /// Cut: the copy is written first, and the undoable remove follows.
        /// </summary>
        public void A(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, table => GetController().GetProjectContext().HUX.Execute(new RemoveRateTableCommand(facility, table)));
        }

        /// <summary>
        /// Copy: the selected rate table's XML goes to the clipboard.
        /// </summary>
        public void a(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, null);
        }

        private void CopyToSession(ISessionProvider sessionProvider, Action<RateTable> onCopied)
        {
            if (GetSelectedItem()?.Item is RateTable table)
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    // The writer must be disposed before the StringWriter is read.
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                    {
                        xmlWriter.WriteStartElement(XmlElementName);
                        xmlWriter.WriteAttributeString("Name", table.Name);
                        xmlWriter.WriteAttributeString("IntervalSize", table.IntervalSize.ToString("R", CultureInfo.InvariantCulture));
                        XmlHelper.A(xmlWriter, "IntervalSizeUnits", table.HvV);
                        foreach (global::GalteZa.IRateTableInterval interval in table.Intervals)
                        {
                            xmlWriter.WriteStartElement("Interval");
                            xmlWriter.WriteAttributeString("Rate", interval.Rate.ToString("R", CultureInfo.InvariantCulture));
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }
                    using (IClipboardPayload session = sessionProvider.GetSession())
                    {
                        session.SetString(stringWriter.ToString());
                    }
                }
                if (onCopied != null)
                {
                    onCopied(table);
                }
            }
        }

        /// <summary>
        /// Paste: a rate table read from the clipboard XML is added at the end of the model's rate
        /// tables, under its name or, when the model has one by that name, a name not yet used;
        /// Undo removes it. A null clipboard string, other XML or a failing read changes nothing
        /// and is only traced.
        /// </summary>
        public void B(ISessionProvider sessionProvider)
        {
            string text;
            using (IClipboardPayload session = sessionProvider.GetSession())
            {
                text = session.GetString();
            }
            if (text == null)
            {
                return;
            }
            try
            {
                using (StringReader stringReader = new StringReader(text))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        RateTable table = null;
                        System.Collections.Generic.List<double> rates = new System.Collections.Generic.List<double>();
                        XmlHelper.A(xmlReader, XmlElementName,
                            attributes =>
                            {
                                XmlHelper.A(attributes, "Name", (string name) => table = new RateTable(facility.GetUniqueName(name, false)));
                                XmlHelper.A(attributes, "IntervalSize", (double size) => { if (table != null) table.IntervalSize = size; });
                                XmlHelper.A(attributes, "IntervalSizeUnits", (int units) => { if (table != null) table.HvV = units; });
                            },
                            child => XmlHelper.A(child, "Interval", interval => XmlHelper.A(interval, "Rate", (double rate) => rates.Add(rate)), null));
                        if (table != null)
                        {
                            table.NumberOfIntervals = rates.Count;
                            for (int i = 0; i < rates.Count; i++)
                            {
                                table.Intervals[i].Rate = rates[i];
                            }
                            GetController().GetProjectContext().HUX.Execute(new AddRateTableCommand(facility, table));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception pasting into rate tables view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>The element a rate table is copied to the clipboard as.</summary>
        private const string XmlElementName = "RateTable";

        /// <summary>
        /// Adds a rate table at the end of the model's rate tables; Undo removes it.
        /// </summary>
        private class AddRateTableCommand : IUndoableAction
        {
            private readonly FacilityModel facility;
            private readonly RateTable table;

            public AddRateTableCommand(FacilityModel facility, RateTable table)
            {
                this.facility = facility;
                this.table = table;
            }

            public void Do()
            {
                facility.GetRateTables().Add(table);
            }

            public void Undo()
            {
                facility.GetRateTables().Remove(table);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddRateTable(), table.Name, facility.Name);
            }
        }

        /// <summary>
        /// Removes a rate table; Undo puts it back at its former position.
        /// </summary>
        private class RemoveRateTableCommand : IUndoableAction
        {
            private readonly FacilityModel facility;
            private readonly RateTable table;
            private readonly int index;

            public RemoveRateTableCommand(FacilityModel facility, RateTable table)
            {
                this.facility = facility;
                this.table = table;
                index = facility.GetRateTables().IndexOf(table);
            }

            public void Do()
            {
                facility.GetRateTables().Remove(table);
            }

            public void Undo()
            {
                facility.GetRateTables().Insert(index, table);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveRateTable(), table.Name, facility.Name);
            }
        }
    }
}
