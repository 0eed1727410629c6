/*
 * Writes a model to XML in one or more passes, adding materials, path decorators and symbols after
 * the base items, plus per-container chart, decorator record and external decoration data.
 * Counters under mWrote, pWrote and sWrote in the shared dictionary record how many entries of
 * each list have been written. Each pass writes only the entries added since, and MoreToWrite
 * reports whether any list has grown past its counter. Entries appended to the public lists
 * between passes are picked up by the next pass.
 */
using Packaging;
using ModelDefinitions;
using Charts;
using Bindings;
using System;
using System.Collections.Generic;
using System.Xml;
using App.Batching;
using ReplenishmentPolicies;
using Elements;
using Curves;
using LinkedElement = App.Facility.AttachedObjectType;
using PathDecorator = Displays.PathDecorator;
using ElementContainer = App.Facility.FacilityModel;

namespace Bindings
{
    /// <summary>
    /// XML sink for model items, materials, path decorators and symbols.
    /// Used to write the Model to XML.
    /// </summary>
    internal class ItemWriter : ItemWriterBase
    {
        #region MEMBER_VARIABLES
        /// <summary>
        /// Entries are written in list order and only from the stored counter onwards; removing or
        /// reordering entries that were already written would shift what the counters point at.
        /// </summary>
        public List<FlowMaterial> Materials = new List<FlowMaterial>();
        public List<Symbol> Symbols = new List<Symbol>();
        public List<PathDecorator> PathDecorators = new List<PathDecorator>();
        #endregion

        public ItemWriter()
        {
        }

        public ItemWriter(ItemWriterBase.emq options)
            : base(options)
        {
        }

        /// <summary>
        /// Missing counters read as 0. Example: with 5 materials and mWrote = 3, this pass writes a
        /// Materials element holding entries 3 and 4 and stores mWrote = 5. A group's element is
        /// left out entirely when its counter already equals the list length. Groups are written as
        /// materials, then path decorators, then symbols.
        /// </summary>
        protected override void WriteItemsToXml(XmlWriter xmlWriter, Dictionary<string, int> dictionary)
        {
            base.WriteItemsToXml(xmlWriter, dictionary);
            if (this.Materials.Count > 0 || this.Symbols.Count > 0 || this.PathDecorators.Count > 0)
            {
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                dictionary.TryGetValue("mWrote", out num);
                dictionary.TryGetValue("sWrote", out num2);
                dictionary.TryGetValue("pWrote", out num3);
                // Null material entries are skipped but still counted, so the counter reaches
                // Materials.Count and the next pass starts after them.
                if (num < this.Materials.Count)
                {
                    xmlWriter.WriteStartElement("Materials");
                    for (int i = num; i < this.Materials.Count; i++)
                    {
                        if (this.Materials[i] != null)
                        {
                            this.Materials[i].B(xmlWriter, this);
                        }
                        num++;
                    }
                    dictionary["mWrote"] = num;
                    xmlWriter.WriteEndElement();
                }
                if (num3 < this.PathDecorators.Count)
                {
                    xmlWriter.WriteStartElement("PathDecorators");
                    for (int i = num3; i < this.PathDecorators.Count; i++)
                    {
                        this.PathDecorators[i].B(xmlWriter, this);
                        num3++;
                    }
                    dictionary["pWrote"] = num3;
                    xmlWriter.WriteEndElement();
                }
                if (num2 < this.Symbols.Count)
                {
                    xmlWriter.WriteStartElement("Symbols");
                    for (int i = num2; i < this.Symbols.Count; i++)
                    {
                        this.Symbols[i].B(xmlWriter, this);
                        num2++;
                    }
                    dictionary["sWrote"] = num2;
                    xmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// A counter missing from the dictionary counts as 0, so any non-empty list reports more
        /// work before its first pass.
        /// </summary>
        protected override bool MoreToWrite(Dictionary<string, int> dictionary)
        {
            if (base.MoreToWrite(dictionary))
            {
                return true;
            }
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            dictionary.TryGetValue("mWrote", out num);
            dictionary.TryGetValue("sWrote", out num2);
            dictionary.TryGetValue("pWrote", out num3);
            return num < this.Materials.Count
                || num2 < this.Symbols.Count
                || num3 < this.PathDecorators.Count;
        }

        // Write additional information for linked elements
        public override void WriteAdditionalInformationFor(XmlWriter writer, LinkedElement element)
        {
            // The chart is reached through the linked element's container (eeV), the same path
            // ItemReader uses to read it back; with no chart, nothing extra is written.
            base.WriteAdditionalInformationFor(writer, element);
            if (element != null && element.eeV != null)
            {
                DataBoundChart chart = element.eeV.cj() as DataBoundChart;
                if (chart != null)
                {
                    chart.A(writer, this, element);
                }
            }
        }
        // Write additional information for element containers
        public override void WriteAdditionalInformationFor(XmlWriter writer, ElementContainer container)
        {
            // Chart children go straight into the container element, while the decorator record is
            // wrapped in an element named DecoratorRecord.dTe, which ItemReader matches on read.
            base.WriteAdditionalInformationFor(writer, container);
            if (container != null)
            {
                DataBoundChart chart = container.cj() as DataBoundChart;
                if (chart != null && chart.HasXMLToWrite)
                    chart.WriteChildrenToXml(writer, this);

                DecoratorRecord record = container.ck() as DecoratorRecord;
                if (record != null && record.HasXMLToWrite) // only if it has something to write.
                {
                    writer.WriteStartElement(DecoratorRecord.dTe);
                    record.WriteChildrenToXml(writer, this);
                    writer.WriteEndElement();
                }
            }
        }

        /* Support for writing additional information for external use */

        public override bool HasAdditionalInformationForExternal(XmlWriter writer, ElementContainer container)
        {
            // Answers whether WriteAdditionalInformationForExternal would add anything beyond the
            // base output, judged by the container's ExternalDecorations.
            if(base.HasAdditionalInformationForExternal(writer, container))
                return true;

            if (container != null)
            {
                ExternalDecorations decorations = container.cK() as ExternalDecorations;
                return decorations != null && decorations.HasXMLToWrite; //only return true if it actually has something to send
            }
            return false;
        }
        public override void WriteAdditionalInformationForExternal(XmlWriter writer, ElementContainer container)
        {
            base.WriteAdditionalInformationForExternal(writer, container);

            if (container != null)
            {
                ExternalDecorations decorations = container.cK() as ExternalDecorations;
                if (decorations != null && decorations.HasXMLToWrite)//only write if we have something to send
                    decorations.WriteChildrenToXml(writer, this);
            }
        }
    }
}
