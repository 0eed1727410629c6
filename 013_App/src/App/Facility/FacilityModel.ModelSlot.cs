using System;
using System.Xml;

namespace App.Facility;

internal partial class FacilityModel
{
    /// <summary>
    /// One entry of a model's save history: when it was saved, with which product version, by
    /// which edition (author), and whether the save was for a copy. Written as a SaveHistory
    /// element inside SaveHistories.
    /// </summary>
    internal sealed class ModelSlot
    {
        private DateTime savedDateTime;

        public ModelSlot(DateTime savedDateTime, string version, string author, bool savingForCopy)
        {
            this.savedDateTime = savedDateTime;
            Version = version;
            Author = author;
            SaveKind = savingForCopy ? @"Copy" : @"Save";
        }

        public string Version { get; }

        public string Author { get; private set; }

        /// <summary>
        /// "Copy" for a save made for a copy of the model, otherwise "Save".
        /// </summary>
        public string SaveKind { get; }

        public void SetAuthor(string author)
        {
            Author = author;
        }

        public void SetTimestamp(DateTime value)
        {
            savedDateTime = value;
        }

        public void WriteXml(XmlWriter writer, Parsing.XmlWriteContext context)
        {
            writer.WriteStartElement("SaveHistory");
            writer.WriteAttributeString("SavedDateTime", XmlConvert.ToString(savedDateTime, XmlDateTimeSerializationMode.RoundtripKind));
            writer.WriteAttributeString("ProductVersion", Version ?? string.Empty);
            writer.WriteAttributeString("Edition", Author ?? string.Empty);
            writer.WriteAttributeString("SavingForCopy", XmlConvert.ToString(SaveKind == @"Copy"));
            writer.WriteEndElement();
        }

        internal void A(XmlWriter writer, Parsing.XmlWriteContext context)
        {
            WriteXml(writer, context);
        }
    }
}
