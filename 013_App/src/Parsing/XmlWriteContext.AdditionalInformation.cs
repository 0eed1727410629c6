namespace Parsing
{
    using System.Xml;
    using App.Facility;

    /// <summary>The rest of XmlWriteContext: what a kind of save writes beside an object or a definition.</summary>
    internal partial class XmlWriteContext
    {
        private IArchive archive;

        /// <summary>A model's definition is referred to by its name, which the load resolves among the definitions it read, the project's models and its libraries.</summary>
        partial void NameDefinition(object definition, ref string reference)
        {
            if (definition is FacilityModel model && !string.IsNullOrEmpty(model.Name))
                reference = model.Name;
        }

        /// <summary>The archive of the document being written, where a save puts what goes beside the main XML (results, data files).</summary>
        public IArchive GetArchive() => archive;

        public IArchive Archive => GetArchive();

        /// <summary>Ties the context to the archive of the container being written, before any content is written.</summary>
        public void SetStreamStore(IArchive archive)
        {
            this.archive = archive;
        }

        public void A(IArchive archive) => SetStreamStore(archive);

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
