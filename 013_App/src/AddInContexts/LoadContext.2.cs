namespace AddInContexts
{
    using System.Xml;
    using App.Facility;

    /// <summary>The rest of LoadContext: what a kind of load reads beside an object or a definition.</summary>
    internal partial class LoadContext
    {
        /// <summary>Reads an element that a kind of load saves beside an object; false for elements it does not know.</summary>
        public virtual bool ReadAdditionalInformationFor(XmlReader reader, AttachedObjectType instance)
        {
            return false;
        }

        /// <summary>Reads an element that a kind of load saves beside a definition from another file.</summary>
        public virtual bool ReadAdditionInformationForExternal(XmlReader reader, FacilityModel definition)
        {
            return false;
        }

        /// <summary>Called when a definition read from the file has been made, before its body is read.</summary>
        public virtual void SetupDefinition(FacilityModel definition)
        {
        }

        /// <summary>Reads an element that a kind of load saves beside a definition; false for elements it does not know.</summary>
        public virtual bool ReadAdditionalInformationFor(XmlReader reader, FacilityModel definition)
        {
            return false;
        }
    }
}
