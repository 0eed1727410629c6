/*
 * Extends the XML write context with lists of the materials, symbols and path decorators that
 * written content collects, and writes them as Materials, PathDecorators and Symbols sections
 * after the content. How far each list has been written is kept in the counters mWrote, sWrote and
 * pWrote, in the dictionary the base class passes in. This lets WriteItemsToXml run in passes,
 * with MoreToWrite asking for another pass while any list has grown past its counter. It also
 * writes the facility view, external and additional-info contexts in the form that ModelReader
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;
using Parsing;
#pragma warning disable IDE1006 // Naming Styles

namespace Displays
{
    /// <summary>
    /// Write handlers for materials, symbols and path decorators
    /// </summary>
    internal class ModelWriter : XmlWriteContext
    {
        /// <summary>
        /// Writing an item may append to these lists; whatever is appended after its section has
        /// closed is written in a later pass.
        /// </summary>
        public List<MaterialBase> Materials = new List<MaterialBase>();
        public List<App.Adapters.SymbolDefinition> Symbols = new List<App.Adapters.SymbolDefinition>();
        public List<PathDecorator> PathDecorators = new List<PathDecorator>();

        #region Constructors
        public ModelWriter() { }
        public ModelWriter(XmlWriteContext.XmlWriteModes aa)
            : base(aa)
        {
        }
        #endregion

        /// <summary>Marks the writer as writing a fragment for the clipboard (true) or the project file (false); set before the content is written.</summary>
        public void SetForClipboard(bool clipboard)
        {
            // Any value other than clipboard selects DQn.
            Mode = clipboard ? XmlWriteContext.XmlWriteModes.Clipboard : XmlWriteContext.XmlWriteModes.DQn;
        }

        /// <summary>
        /// The document header, written on the document's root element before its content: the
        /// file version the document is saved with, which the reader's
        /// <see cref="ModelReader.ReadDocumentAttributes"/> reads back. EndDocument writes the
        /// items the content collected.
        /// </summary>
        public void BeginDocument(XmlWriter aa)
        {
            // Invariant culture keeps the written number independent of the current culture.
            XmlHelper.WriteAttribute(aa, "FileVersion", FileVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // The name the symbol store's writer calls.
        public void a(XmlWriter aa) => BeginDocument(aa);

        /// <summary>
        /// Override the WriteItemsToXml so that we can write our items.
        /// </summary>
        /// <param name="aa"></param>
        /// <param name="ab">Our own count of materials, symbols and path decorators</param>
        protected override void WriteItemsToXml(XmlWriter aa, Dictionary<string, int> ab)
        {
            base.WriteItemsToXml(aa, ab);
            if (Materials.Count > 0 || Symbols.Count > 0 || PathDecorators.Count > 0)
            {
                int ac = 0;
                int ad = 0;
                int ae = 0;
                // A counter missing from the dictionary reads as 0, so the first pass starts every
                // list at its first item.
                ab.TryGetValue("mWrote", out ac);
                ab.TryGetValue("sWrote", out ad);
                ab.TryGetValue("pWrote", out ae);

                // For example, with 3 materials and mWrote at 1, items 1 and 2 are written and
                // mWrote becomes 3. A list that has not grown opens no empty section.
                if (ac < Materials.Count)
                {
                    aa.WriteStartElement("Materials");
                    // Count is checked on each iteration, so items appended to this list while it
                    // is written are included in this pass.
                    for (int af = ac; af < Materials.Count; ++af)
                    {
                        // Null materials are skipped but still counted, so mWrote reaches
                        // Materials.Count and the next pass starts after them.
                        if (Materials[af] != null)
                        {
                            Materials[af].WriteXml(aa, this);
                        }
                        ac++;
                    }
                    ab["mWrote"] = ac;
                    aa.WriteEndElement();
                }
                // Sections go in the order materials, path decorators, symbols. Materials or
                // decorators added while symbols are written therefore wait for the next pass,
                // which opens a new section for them.
                if (ae < PathDecorators.Count)
                {
                    aa.WriteStartElement("PathDecorators");
                    for (int ag = ae; ag < PathDecorators.Count; ++ag)
                    {
                        PathDecorators[ag].WriteXml(aa, this);
                        ae++;
                    }
                    ab["pWrote"] = ae;
                    aa.WriteEndElement();
                }
                if (ad < Symbols.Count)
                {
                    aa.WriteStartElement("Symbols");
                    for (int ah = ad; ah < Symbols.Count; ++ah)
                    {
                        Symbols[ah].WriteXml(aa, this);
                        ad++;
                    }
                    ab["sWrote"] = ad;
                    aa.WriteEndElement();
                }
            }
        }

        protected override bool MoreToWrite(Dictionary<string, int> aa)
        {
            if (base.MoreToWrite(aa))
                return true;

            int ab = 0;
            int ac = 0;
            int ad = 0;
            aa.TryGetValue("mWrote", out ab);
            aa.TryGetValue("sWrote", out ac);
            aa.TryGetValue("pWrote", out ad);
            // True while any list holds items past its counter; a skipped null material still
            // counts as written.
            return (ab < Materials.Count || ac < Symbols.Count || ad < PathDecorators.Count);
        }

        public override void WriteAdditionalInformationFor(XmlWriter aa, App.Facility.AttachedObjectType ab)
        {
            base.WriteAdditionalInformationFor(aa, ab);
            // Nothing is added when the object or its facility is null, or when the facility's
            // primary context is not an ObjectView.
            if (ab is { Facility: { } ac })
            {
                if (ac.GetPrimaryContext() is App.Tokens.ObjectView ad)
                {
                    ad.WriteObjectXml(aa, this, ab);
                }
            }
        }

        public override void WriteAdditionalInformationFor(XmlWriter aa, App.Facility.FacilityModel ab)
        {
            base.WriteAdditionalInformationFor(aa, ab);
            if (ab != null)
            {
                // The view's XML is written without a wrapper and read back by the view's ReadXml.
                // The additional info gets its own element, which ModelReader matches by name.
                if (ab.GetPrimaryContext() is App.Tokens.ObjectView bg && bg.HasXMLToWrite)
                {
                    ((GraphicsContainer)bg).WriteXml(aa, this);
                }
                if (ab.GetTertiaryContext() is App.Tokens.AdditionalInfo bh && bh.HasXMLToWrite)
                {
                    aa.WriteStartElement(App.Tokens.AdditionalInfo.ElementName);
                    ((GraphicsContainer)bh).WriteXml(aa, this);
                    aa.WriteEndElement();
                }
            }
        }

        public override bool HasAdditionalInformationForExternal(XmlWriter aa, App.Facility.FacilityModel ab)
        {
            if (base.HasAdditionalInformationForExternal(aa, ab))
                return true;
            if (ab != null)
            {
                App.Tokens.ExternalInfo ba = ab.GetSecondaryContext() as App.Tokens.ExternalInfo;
                // Only an ExternalInfo secondary context that has XML to write counts.
                return (ba != null && ba.HasXMLToWrite);
            }
            return false;
        }

        public override void WriteAdditionalInformationForExternal(XmlWriter aa, App.Facility.FacilityModel ab)
        {
            base.WriteAdditionalInformationForExternal(aa, ab);
            if (ab != null)
            {
                App.Tokens.ExternalInfo ac = ab.GetSecondaryContext() as App.Tokens.ExternalInfo;
                // Written without a wrapper element; ModelReader hands the element to
                // ExternalInfo.FromXml.
                if (ac != null && ac.HasXMLToWrite)
                {
                    ((GraphicsContainer)ac).WriteXml(aa, this);
                }
            }
        }
    }
}
