namespace App.Facility
{
    using System.Collections.Generic;
    using System.Xml;
    using AddInContexts;
    using Dorvetec.DorvetecEnums;
    using App.Model;
    using Parsing;

    /// <summary>
    /// An object placed in a model (an instance of an object definition): its definition, its
    /// instance name, whether other models see it, and the property values it carries.
    /// </summary>
    internal class AttachedObjectType : ObjectInstance
    {
        private readonly FacilityModel definition;

        public AttachedObjectType(FacilityModel definition, string name, ElementScope scope)
            : base(definition, name)
        {
            this.definition = definition;
            Scope = scope;
        }

        /// <summary>The object definition this is an instance of.</summary>
        public FacilityModel Definition => definition;

        /// <summary>Whether the object is seen only in its own model (Private) or also where the model is used (Public).</summary>
        public ElementScope Scope { get; set; }

        /// <summary>Writes the attributes a kind of object saves on its element; the base saves none of its own.</summary>
        protected virtual void WriteAttributesToXml(XmlWriter writer, XmlWriteContext context)
        {
        }

        /// <summary>Reads the attributes a kind of object saved on its element; the base reads none of its own.</summary>
        protected virtual void ReadAttributesFromXml(XmlReader reader, LoadContext context, Dictionary<string, string> attributeNameToTypeString)
        {
        }

        /// <summary>Writes the child elements a kind of object saves: the base writes what the kind of save keeps beside the object.</summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, XmlWriteContext context)
        {
            context.WriteAdditionalInformationFor(writer, this);
        }

        /// <summary>
        /// Reads one child element of the object's element; true when it was taken. The base takes
        /// what the kind of load keeps beside the object.
        /// </summary>
        protected virtual bool ReadBodyFromXml(XmlReader reader, LoadContext context)
        {
            return context.ReadAdditionalInformationFor(reader, this);
        }

        /// <summary>Called when the object's element has been read, attributes and body.</summary>
        protected virtual void ReadFromXmlDone(XmlReader reader, LoadContext context, Dictionary<string, string> attributeNameToTypeString)
        {
        }
    }
}
