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
            model = context;
        }

        private readonly FacilityModel model;

        /// <summary>
        /// A Gantt move of the candidate's work from one resource of the list to another (undone
        /// with the two resources swapped): the candidate's rule for the list and seize location
        /// takes the new resource; a rule is added when the candidate has none there.
        /// </summary>
        public void A(string candidateEntity, string resourceName, string oldResource, string newResource, string resourceListName, string seizeLocation)
        {
            ResourceListRequirement requirement = null;
            foreach (ResourceListRequirement rule in this)
            {
                if (Csv.NameComparer.AreEqual(rule.CandidateEntity, candidateEntity) && Csv.NameComparer.AreEqual(rule.ResourceListName, resourceListName) && Csv.NameComparer.AreEqual(rule.SeizeLocation, seizeLocation))
                {
                    requirement = rule;
                    break;
                }
            }
            if (requirement == null)
            {
                requirement = new ResourceListRequirement(model);
                requirement.CandidateEntity = candidateEntity;
                requirement.ResourceListName = resourceListName;
                requirement.SeizeLocation = seizeLocation;
                Add(requirement);
            }
            requirement.RequiredResource = newResource;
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
