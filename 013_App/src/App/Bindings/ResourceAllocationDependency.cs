/*
 * Represents one editable dependency row: a candidate entity, the entity it follows, a resource or
 * list name, a seize location and a prior-usage count, with change notification and validation
 * text. UpdateResourceOrListReference resolves the name against the FacilityModel in three ways:
 * first as a resource element, then as an indexed item such as "Pool[2]" of a resource agent, and
 * finally through the ReferenceBinding. Model events relayed by DependencyBindingList and
 * callbacks from the ReferenceBinding rerun that resolution and raise PropertyChanged for
 * ResourceOrListName. Rows are saved as XML attributes, and the count is omitted when it is 1.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using AddInContexts;
using AgentModel;
using App.Expressions2;
using App.Facility;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using Dorvetec.Containers;
using ValueProviders;
using AgentModel;

namespace App.Bindings
{
    /// <summary>
    /// IDataErrorInfo supplies validation text for ResourceOrListName only; INotifyPropertyChanged
    /// is raised by every setter and after re-resolution.
    /// </summary>
    internal class ResourceAllocationDependency : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// The same element name is written by WriteXml and checked by ReadXml and LoadFromXml.
        /// </summary>
        private const string SerializationName = "ResourceAllocationDependency";

        private readonly FacilityModel m_context;
        private readonly Action<ChangeKind> m_referenceTargetChanged;
        private readonly Action<ReferenceKind> m_referenceTargetListChanged;
        private readonly ReferenceBinding m_resourceOrListReference;
        /// <summary>
        /// Set only when the name resolved to a resource element or to an indexed resource agent;
        /// otherwise null.
        /// </summary>
        private AttachedObjectType m_resourceOrList;
        /// <summary>
        /// The bracketed part, such as "[2]", kept so the getter can rebuild the full name from the
        /// element's current instance name.
        /// </summary>
        private string m_listNameItemSpecifier;
        /// <summary>
        /// Raw text as last set; it drives resolution and appears in the error message.
        /// </summary>
        private string m_resourceOrListName;
        private string m_candidateEntity;
        private string m_entityReference;
        private string m_location;
        /// <summary>
        /// Starts at 1, the same value that WriteXml leaves out.
        /// </summary>
        private int m_priorUsageCount = 1;
        private PropertyChangedEventHandler m_propertyChanged;

        public ResourceAllocationDependency(FacilityModel context)
        {
            this.m_context = context;
            this.m_referenceTargetChanged = this.OnReferenceTargetChanged;
            this.m_referenceTargetListChanged = this.On_ReferenceTargetListChanged;
            this.m_resourceOrListReference = new ReferenceBinding(this.m_referenceTargetChanged,
                this.m_referenceTargetListChanged);
        }

        [Browsable(false)]
        public ReferenceBinding Resolver
        {
            get { return this.m_resourceOrListReference; }
        }

        [Obfuscation(Exclude = true)]
        [SpecialEditor(VisitStage.Member0)]
        [DisplayName("Resource/List Name")]
        public string ResourceOrListName
        {
            // Prefers the resolved element's current instance name, so a renamed element shows its
            // new name; "Pool[2]" resolved to Pool reads back as "Pool[2]". Otherwise the getter
            // falls back to the binding's reference name, then to the raw text.
            get
            {
                if (this.m_resourceOrList != null)
                {
                    return this.m_resourceOrList.InstanceName +
                           (this.m_listNameItemSpecifier == null
                               ? string.Empty
                               : this.m_listNameItemSpecifier);
                }

                return (this.m_resourceOrListReference.ReferenceName() ?? this.m_resourceOrListName);
            }
            set
            {
                // The raw text is stored before resolving, because resolution reads it.
                this.m_resourceOrListName = value;
                this.UpdateResourceOrListReference();
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
            }
        }

        /// <summary>
        /// Returns true when the name resolved as an element or as an indexed item, and also when
        /// Resolve returns null without flagging a list; it returns false when Resolve returns an
        /// object or flags a list.
        /// </summary>
        private bool UpdateResourceOrListReference()
        {
            // Clearing first means a failed attempt leaves no stale element, index or reference
            // behind.
            this.m_resourceOrList = null;
            this.m_listNameItemSpecifier = null;
            this.m_resourceOrListReference.Clear();

            AttachedObjectType candidate = m_context.FindElement2(m_resourceOrListName);

            if (candidate != null && candidate.GetObjectDefinition().IsResource())
            {
                this.m_resourceOrList = candidate;
                return true;
            }

            // Captures word characters and one bracketed number: "Pool[2]" gives "Pool" and "[2]".
            // The pattern is not anchored, so text around them still matches. The timeout bounds
            // matching time.
            Match match = Regex.Match(
                m_resourceOrListName ?? string.Empty,
                @"(\w+)(\[\d+\])",
                RegexOptions.None,
                TimeSpan.FromSeconds(5));

            if (match.Success && match.Groups.Count >= 3)
            {
                string list = match.Groups[1].Value;

                AttachedObjectType potentialList = m_context.FindElement2(list);
                // Only an agent instance whose definition is a resource is accepted as the indexed
                // list.
                if (potentialList is AgentInstance && potentialList.GetObjectDefinition().IsResource())
                {
                    this.m_resourceOrList = potentialList;
                    this.m_listNameItemSpecifier = match.Groups[2].Value;
                    return true;
                }
            }

            bool isList;
            // Final attempt: the binding resolves the name as an object list and reports through
            // isList whether it found a list.
            if (this.m_resourceOrListReference.Resolve(m_resourceOrListName, this.m_context, ListType.Object, out isList) == null
                && !isList)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports an error only when nothing resolved and the name is not blank, so an empty name
        /// is not an error.
        /// </summary>
        private string Get_Validate_ResourceOrListName()
        {
            if (this.m_resourceOrList == null
                && !this.m_resourceOrListReference.HasReference())
            {
                if (!string.IsNullOrWhiteSpace(this.m_resourceOrListName))
                {
                    return string.Format("Cannot find resource or list with the name '{0}'.", this.m_resourceOrListName);
                }
            }

            return null;
        }

        [Obfuscation(Exclude = true)]
        public string CandidateEntity
        {
            get { return this.m_candidateEntity; }
            set
            {
                this.m_candidateEntity = value;
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.CandidateEntity));
            }
        }

        [Obfuscation(Exclude = true)]
        public string FollowsEntity
        {
            get { return this.m_entityReference; }
            set
            {
                this.m_entityReference = value;
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.FollowsEntity));
            }
        }

        [Obfuscation(Exclude = true)]
        public string SeizeLocation
        {
            get { return this.m_location; }
            set
            {
                this.m_location = value;
                this.OnPropertyChanged("SeizeLocation");
            }
        }
        [Obfuscation(Exclude = true)]
        public int PriorUsageCount
        {
            get { return this.m_priorUsageCount; }
            set
            {
                // Values below 1 are ignored, yet the notification still fires, so the count never
                // drops below 1.
                if (value >= 1)
                {
                    this.m_priorUsageCount = value;
                }
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.PriorUsageCount));
            }
        }

        /// <summary>
        /// Re-resolves without raising any notification.
        /// </summary>
        public void Refresh()
        {
            UpdateResourceOrListReference();
        }

        /// <summary>
        /// Only a row that currently shows an error re-resolves, and it notifies when the new
        /// attempt returns true.
        /// </summary>
        public void ValidateAndNotify()
        {
            if (this.Get_Validate_ResourceOrListName() != null)
            {
                if (this.UpdateResourceOrListReference())
                {
                    this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
                }
            }
        }

        /// <summary>
        /// Acts only when the changed object is this row's resolved element; it notifies when
        /// re-resolution returns false.
        /// </summary>
        public void OnResourceChanged(AttachedObjectType candidate)
        {
            if (this.m_resourceOrList != null &&
                this.m_resourceOrList == candidate &&
                !this.UpdateResourceOrListReference())
            {
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
            }
        }

        /// <summary>
        /// Copies the display name into the raw text so that later resolutions look up the current
        /// name.
        /// </summary>
        public void OnResourceRenamed(AttachedObjectType target)
        {
            if (this.m_resourceOrList == target)
            {
                this.m_resourceOrListName = this.ResourceOrListName;
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
            }
        }

        /// <summary>
        /// Handles two cases. If the bound element is no longer a resource, the row re-resolves. If
        /// the row is unresolved, its raw text equals the element's instance name and the element
        /// is a resource, the row binds to it. An indexed name such as "Pool[2]" never equals an
        /// instance name, so the second case misses it.
        /// </summary>
        public void OnResourceAvailabilityChanged(AttachedObjectType candidate)
        {
            if (candidate == null)
            {
                return;
            }

            if (this.m_resourceOrList != null &&
                this.m_resourceOrList == candidate &&
                !candidate.GetObjectDefinition().IsResource())
            {
                if (!this.UpdateResourceOrListReference())
                {
                    this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
                }
            }
            else if (this.m_resourceOrList == null &&
                     this.m_resourceOrListName == candidate.InstanceName &&
                     candidate.GetObjectDefinition().IsResource() &&
                     this.UpdateResourceOrListReference())
            {
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
            }
        }

        /// <summary>
        /// Same steps as ValidateAndNotify; DependencyBindingList calls it when step agents change.
        /// </summary>
        public void RevalidateResource()
        {
            if (this.Get_Validate_ResourceOrListName() != null) 
            {
                if (this.UpdateResourceOrListReference())
                {
                    this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
                }
            }
        }
        [Browsable(false)]
        public string Error
        {
            // The row-level error is always null; errors come only through the indexer.
            get { return null; }
        }

        /// <summary>
        /// Only ResourceOrListName is validated; every other property yields null.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(_ => _.ResourceOrListName))
                {
                    return Get_Validate_ResourceOrListName();
                }

                return null;
            }
        }

        /// <summary>
        /// Handlers are combined and removed in a compare-exchange loop: if another thread replaced
        /// the delegate between the read and the exchange, the loop retries on the newer value, so
        /// concurrent subscriptions are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var prevHandler = this.m_propertyChanged;
                PropertyChangedEventHandler newHandler;
                do
                {
                    newHandler = prevHandler;
                    var updatedHandler = (PropertyChangedEventHandler)Delegate.Combine(newHandler, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                        ref this.m_propertyChanged, updatedHandler, newHandler);
                }
                while (prevHandler != newHandler);
            }
            remove
            {
                var prevHandler = this.m_propertyChanged;
                PropertyChangedEventHandler newHandler;
                do
                {
                    newHandler = prevHandler;
                    var updatedHandler = (PropertyChangedEventHandler)Delegate.Remove(newHandler, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                        ref this.m_propertyChanged, updatedHandler, newHandler);
                }
                while (prevHandler != newHandler);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.m_propertyChanged != null)
            {
                this.m_propertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Writes the display name from the getter, not the raw text; the count is written only
        /// when it differs from the default of 1.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
        {
            writer.WriteStartElement(SerializationName);
            XmlHelper.WriteAttribute(writer, "ResourceOrListName", this.ResourceOrListName);
            XmlHelper.WriteAttribute(writer, "CandidateEntityName", this.CandidateEntity);
            XmlHelper.WriteAttribute(writer, "DependentEntityName", this.FollowsEntity);
            XmlHelper.WriteAttribute(writer, "SeizeLocation", this.SeizeLocation);
            if (this.PriorUsageCount != 1)
            {
                XmlHelper.WriteAttribute(writer, "DependentEntityNumberSeizes", this.PriorUsageCount, 0);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each attribute goes through its property setter, so the name is resolved against the
        /// model as it is read, and a stored count below 1 is ignored.
        /// </summary>
        public bool ReadXml(System.Xml.XmlReader reader, LoadContext ctx)
        {
            return XmlHelper.ReadElement(reader, SerializationName, (reader2) =>
            {
                XmlHelper.ReadAttribute(reader, "ResourceOrListName", _ => this.ResourceOrListName = _);
                XmlHelper.ReadAttribute(reader, "CandidateEntityName", _ => this.CandidateEntity = _);
                XmlHelper.ReadAttribute(reader, "DependentEntityName", _ => this.FollowsEntity = _);
                XmlHelper.ReadAttribute(reader, "SeizeLocation", _ => this.SeizeLocation = _);
                XmlHelper.ReadAttribute(reader, "DependentEntityNumberSeizes", _ => this.PriorUsageCount = _);
            }, null);
        }

        /// <summary>
        /// Returns null when the reader is not on a row element, which lets the list's reader
        /// report that element as not consumed.
        /// </summary>
        internal static ResourceAllocationDependency LoadFromXml(System.Xml.XmlReader reader, LoadContext ctx, FacilityModel context)
        {

            if (reader.Name == SerializationName)
            {
                var newRow = new ResourceAllocationDependency(context);
                newRow.ReadXml(reader, ctx);
                return newRow;
            }

            return null;
        }

        /// <summary>
        /// An Item or Any change re-resolves and notifies when that returns false; a Model change
        /// keeps the current display name as the raw text and always notifies.
        /// </summary>
        private void OnReferenceTargetChanged(ChangeKind whatChanged)
        {
            if (whatChanged == ChangeKind.Item || whatChanged == ChangeKind.Any)
            {
                if (!this.UpdateResourceOrListReference())
                {
                    this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
                }
            }
            else if (whatChanged == ChangeKind.Model)
            {
                m_resourceOrListName = this.ResourceOrListName;
                this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
            }
        }

        /// <summary>
        /// Re-resolves and always notifies, whatever the outcome.
        /// </summary>
        private void On_ReferenceTargetListChanged(ReferenceKind args)
        {
            this.UpdateResourceOrListReference();
            this.OnPropertyChanged(PropertyNameResolver<ResourceAllocationDependency>.GetPropertyName(r => r.ResourceOrListName));
        }
    }
}
