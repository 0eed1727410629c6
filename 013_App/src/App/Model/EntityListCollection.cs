using System.ComponentModel;
using App.Bindings;
using App.Facility;
using Parsing;

namespace App.Model
{
    /// <summary>
    /// The release rules of one model: which resource of a resource list a candidate entity
    /// requires, and where it is seized. The run builds its release rule lookup from this list.
    /// </summary>
    internal sealed class EntityListCollection : BindingList<ResourceListRequirement>
    {
        /// <summary>
        /// The element the rules are saved under, the name the run requests give the same rules.
        /// </summary>
        private const string SerializationName = "ResourceListRequirements";

        /// <summary>
        /// Takes the model the rules belong to; each rule holds its own reference to it.
        /// </summary>
        public EntityListCollection(FacilityModel context)
        {
        }

        /// <summary>
        /// Binds every rule's resource list and required resource again by their names, once the
        /// model they name has loaded.
        /// </summary>
        public void ResolveReferences()
        {
            foreach (ResourceListRequirement requirement in this)
            {
                requirement.RefreshBindings();
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
        {
            writer.WriteStartElement(SerializationName);
            foreach (var row in this)
            {
                row.WriteXml(writer, ctx);
            }
            writer.WriteEndElement();
        }
    }
}
