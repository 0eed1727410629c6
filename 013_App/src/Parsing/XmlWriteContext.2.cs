namespace Parsing
{
    using System.Xml;
    using App.Facility;

    /// <summary>The rest of XmlWriteContext: what a kind of save writes beside an object or a definition.</summary>
    internal partial class XmlWriteContext
    {
        /// <summary>Writes what a kind of save keeps beside an object; the base keeps nothing.</summary>
        public virtual void WriteAdditionalInformationFor(XmlWriter writer, AttachedObjectType instance)
        {
        }

        public virtual bool HasAdditionalInformationForExternal(XmlWriter writer, FacilityModel definition)
        {
            return false;
        }

        public virtual void WriteAdditionalInformationForExternal(XmlWriter writer, FacilityModel definition)
        {
        }

        /// <summary>Writes what a kind of save keeps beside a definition; the base keeps nothing.</summary>
        public virtual void WriteAdditionalInformationFor(XmlWriter writer, FacilityModel definition)
        {
        }
    }
}
