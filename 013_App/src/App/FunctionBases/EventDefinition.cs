/*
 * Represents one named event of an element definition as an item that can be edited, saved and
 * searched. Edits through Name, Description, SetIsPrivate and SetAliases raise PropertyChanged.
 * When the owning element, reached through ownerLink, is a FacilityModel, they also ask it to
 * update, and renames and alias changes are reported to that owner. The property grid edits the
 * same members through GetGridPropertyItemList, with CanRenameTo passed in to check new names.
 * WriteXml and ReadXml round-trip the name, aliases, description and visibility.
 * ReadEventDefinition hands a placeholder definition to the owner's event collection first and
 * only then reads the stored values into it.
 */
using System;
using System.Linq;
using System.Xml;
using wj = System.ComponentModel;
using Dorvetec;
using App.Elements;
using App.Facility;
using App.Model;
using App.Support;
using AddInContexts;
using AddInRegistry;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;
/////////////////////////////////////////////////////////////////////////////////////////////////
namespace App.FunctionBases
{
    internal class EventDefinition : IGridObject, IOwnershipCheck, wj.INotifyPropertyChanged, IItemDescriptor, GalteZa.IEventDefinition, ISearchable
    {
        private string name;
        private string description;
        private bool isPrivate;
        /// <summary>
        /// Position of this event in a run space's EventRunSpaces array:
        /// EventDefinitionBinding.ResolveTrigger returns runSpace.EventRunSpaces[index], so this
        /// value has to line up with that array.
        /// </summary>
        public int index;
        /// <summary>
        /// Collection this event belongs to. While it is null, DefinitionOwner is null and the
        /// owner notifications, the FacilityModel update, the owner-based name checks and
        /// ProjectItemName's owner lookup are all skipped.
        /// </summary>
        public EventCollection ownerLink;

        public EventCollection doG => ownerLink;
        private const string ElementName = "Event";
        /// <summary>
        /// Trimmed alias names built by SetAliases. Null means no aliases, and in that case
        /// GetAliases returns null and WriteXml writes no Aliases value.
        /// </summary>
        private string[] aliases;
        //////////////////////////////////////////////////////////////////////////////////////////
        public EventDefinition(string name, bool isPrivate)
        {
            this.name = name;
            this.isPrivate = isPrivate;
            // Starts as an empty string rather than null, so WriteXml's IsNullOrEmpty check leaves
            // Description out for a fresh event.
            description = string.Empty;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The old name is captured before assignment because the owner's rename
                // notification needs it. There is no equality check, so assigning the same name
                // again still raises PropertyChanged and the rename notification.
                string oldName = name;
                name = value;
                NotifyPropertyChanged("Name");
                // Runs after NotifyPropertyChanged, so PropertyChanged listeners and any
                // FacilityModel update have already happened when the owner hears of the rename.
                DefinitionOwner?.NotifyEventDefinitionRenamed(this, oldName);
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public bool IsPrivate()
        {
            return isPrivate;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public void SetIsPrivate(bool isPrivate)
        {
            this.isPrivate = isPrivate;
            NotifyPropertyChanged("IsPrivate");
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public EventDefinitionBinding CreateBinding(EventBindingList formCategory)
        {
            return new EventDefinitionBinding(this, formCategory);
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string GetAliases()
        {
            // Joins with ", ": for example aliases {"Start","Go"} give "Start, Go", which
            // SetAliases splits and trims back into the same array.
            if (aliases != null)
                return string.Join(", ", aliases);

            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public void SetAliases(string s)
        {
            // Null, empty or whitespace-only input clears the aliases. Otherwise each
            // comma-separated part is trimmed, so " a , b" yields {"a","b"}, while "a,,b" keeps an
            // empty middle entry.
            if (string.IsNullOrWhiteSpace(s))
                aliases = null;
            else
                aliases = s.Split(',').Select(part => part.Trim()).ToArray();

            // Reported through the rename notification, with the current name passed as the old
            // name because the name itself has not changed.
            DefinitionOwner?.NotifyEventDefinitionRenamed(this, Name);
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public bool HasAlias(string alias)
        {
            // With no aliases the result is false. Otherwise it is true as soon as NameComparer.a
            // accepts any stored alias against the argument.
            if (aliases != null)
            {
                foreach (string usedAlias in aliases)
                {
                    if (NameComparer.a(usedAlias, alias))
                        return true;
                }
            }
            return false;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        ElementDefinitionBase DefinitionOwner => ownerLink?.CkY;
        //////////////////////////////////////////////////////////////////////////////////////////
        private void NotifyPropertyChanged(string s)
        {
            // Listeners are notified first. The Update call happens only when the owning element
            // is a FacilityModel, so other owner kinds get just the PropertyChanged event.
            PropertyChanged?.Invoke(this, new wj.PropertyChangedEventArgs(s));
            if (ownerLink != null && ownerLink.CkY != null && ownerLink.CkY is FacilityModel)
                ((FacilityModel)ownerLink.CkY).Update(FacilityModel.ChangeKind.glt);
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public event wj.PropertyChangedEventHandler PropertyChanged;
        //////////////////////////////////////////////////////////////////////////////////////////
        public object Item => this;
        //////////////////////////////////////////////////////////////////////////////////////////
        public string Group => ResourceStrings.Oe();
        //////////////////////////////////////////////////////////////////////////////////////////
        public int GroupImportance => 0;
        //////////////////////////////////////////////////////////////////////////////////////////
        public string DisplayName => Name;
        //////////////////////////////////////////////////////////////////////////////////////////
        public string ObjectType => ElementName;
        //////////////////////////////////////////////////////////////////////////////////////////
        public string Category => null;
        //////////////////////////////////////////////////////////////////////////////////////////
        public int IconIndex => 8;
        //////////////////////////////////////////////////////////////////////////////////////////
        public System.Drawing.Image Icon
        {
            get { return null; }
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public int StateIconIndex
        {
            get { return 0; }
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string Summary
        {
            get { return null; }
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public void Rename(string newName)
        {
            // Goes through the Name setter, so it raises the same notifications, but it does not
            // call CanRenameTo itself.
            Name = newName;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public bool CanRenameTo(string newName, ref string errorMessage)
        {
            // Syntax is checked for every candidate, including one equal to the current name.
            if (!NameValidator.TryValidateName(newName, ref errorMessage))
                return false;

            // A name that NameComparer.a matches to the current one skips the owner and facility
            // checks, so re-entering the current name needs only the syntax check.
            if (!NameComparer.a(newName, Name))
            {    if (DefinitionOwner != null && !DefinitionOwner.IsValidIdentifier(newName, ref errorMessage))
                    return false;

                // The facility check applies only when the owning element is a FacilityModel. It
                // is separate from the owner's IsValidIdentifier check, and both must pass.
                FacilityModel facility = null;
                if (ownerLink != null)
                    facility = ownerLink.CkY as FacilityModel;

                if (facility != null && !facility.TryValidateName(newName, ref errorMessage))
                    return false;
            }
            return true;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string GetGridObjectClassName()
        {
            return ResourceStrings.OE();
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string GetGridObjectDescription()
        {
            return ResourceStrings.Od();
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public string GetGridObjectInstanceName()
        {
            return Name;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext pc)
        {
            // Two category items are added first. The three property items below pass general as
            // their parent, and none is placed under advanced here.
            PropertyGridItem general = PropertyGridItem.A(ResourceStrings.DE(), null, null, null, true);
            PropertyGridItem advanced = PropertyGridItem.A(ResourceStrings.cS(), null, null, null, true);
            items.Add(general);
            items.Add(advanced);
            // The Name row hands CanRenameTo to GridPropertyBase along with a getter and a setter
            // that go through the Name property.
            items.Add(new PropertyGridItem(ResourceStrings.OH(), general, Name, null, PropertyGridFeel.none, ResourceStrings.Of(), new GridPropertyBase<string>(() => Name, x => Name = x, CanRenameTo, null, null, null, null, null, null)));
            // Description uses a multiline editor with an empty-string default and no validator.
            items.Add(new PropertyGridItem(ResourceStrings.Og(), general, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.OF(), new GridPropertyBase<string>(() => Description, x => Description = x, null, null, null, null, null, null, null)));
            // The grid shows visibility as a public flag, the inverse of isPrivate. The getter
            // returns !IsPrivate(), the setter calls SetIsPrivate(!x), the default is true and the
            // choices are "True" and "False".
            items.Add(new PropertyGridItem(ResourceStrings.Oh(), general, !IsPrivate(), true, PropertyGridFeel.none, ResourceStrings.OG(), new GridPropertyBase<bool>(() => !IsPrivate(), x => SetIsPrivate(!x), () => new string[] { "True", "False" })));

            return items;
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public bool IsOwnedBy(PropertyGridContext objectBeingChecked)
        {
            // Owned only when the context is an ElementDefinitionBase whose GetEvents() compares
            // equal (==) to this event's ownerLink; any other context type gives false.
            ElementDefinitionBase owner = objectBeingChecked as ElementDefinitionBase;
            return owner != null && ownerLink == owner.GetEvents();
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        string GalteZa.IEventDefinition.Description { get => Description; set => Description = value; }
        //////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////
        // Serialization
        //////////////////////////////////////////////////////////////////////////////////////////
        public void WriteXml(XmlWriter writer)
        {
            // Start the element tag
            writer.WriteStartElement(ElementName);

            // Name is always written. Aliases, description and the visibility flag are written
            // only when they differ from a new public event with no aliases and an empty
            // description.
            XmlHelper.a(writer, "Name", Name);

            if (GetAliases() != null)
                XmlHelper.B(writer, "Aliases", GetAliases());

            if (!string.IsNullOrEmpty(Description))
                XmlHelper.a(writer, "Description", Description);

            // Only a private event writes Public="False". A public event writes nothing, and a
            // definition made by ReadEventDefinition starts public, so reading it back without the
            // value keeps it public.
            if (IsPrivate())
                XmlHelper.a(writer, "Public", "False");

            // End the element tag
            writer.WriteEndElement();
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        public void ReadXml(XmlReader reader, LoadContext schemaType)
        {
            // Applies each value found through this instance's own setters, so loading raises the
            // same change and rename notifications as editing does.
            XmlHelper.A(reader, ElementName,
                p0 =>
                {
                    // Name
                    string newName = p0.GetAttribute("Name");
                    // An empty name, or one that NameComparer.a matches to the current name,
                    // leaves Name untouched and triggers no rename notification.
                    if (!string.IsNullOrEmpty(newName) && !NameComparer.a(newName, Name))
                    {
                        // Only for the DQw load format with an attached owner is the incoming name
                        // passed through the owner's GetUniqueName; for every other case it is
                        // assigned as read.
                        if (schemaType.d() == LoadContext.ExperimentFormat.DQw && DefinitionOwner != null)
                            Name = DefinitionOwner.GetUniqueName(newName, false);
                        else
                            Name = newName;
                    }

                    // Aliases
                    XmlHelper.A(reader, "Aliases", p1 => SetAliases(p1));

                    // Description
                    string description = p0.GetAttribute("Description");
                    // A missing or empty description keeps the current value.
                    if (!string.IsNullOrEmpty(description))
                        Description = description;

                    // Public
                    XmlHelper.A(p0, "Public", p1 => SetIsPrivate(!p1));
                }, null);
        }
        //////////////////////////////////////////////////////////////////////////////////////////
        // Static helper function to read a single event definition.
        public static EventDefinition ReadEventDefinition(XmlReader reader, LoadContext schemaType, ElementDefinitionBase elementOwner)
        {
            // Returns null without touching the reader when it is not positioned on an Event
            // element.
            EventDefinition eventDefinition = null;
            if (reader.Name == ElementName)
            {
                // The placeholder name stays only if the stored name is empty. Otherwise ReadXml
                // replaces it.
                eventDefinition = new EventDefinition("__TEMP_EVENT___", false);
                // Done before ReadXml because ReadXml's unique-name step only runs while
                // DefinitionOwner, taken from ownerLink, is non-null.
                elementOwner.GetEvents().B(eventDefinition);
                eventDefinition.ReadXml(reader, schemaType);
            }
            return eventDefinition;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public string ProjectItemName()
        {
            if (DefinitionOwner != null)
            {
                // A FacilityModel owner with a Runtime reports the runtime's name. Any other owner
                // reports its own Name, and a detached event reports null.
                FacilityModel structureInfo = DefinitionOwner as FacilityModel;
                return ((structureInfo != null && structureInfo.Runtime != null) ?
                    structureInfo.Runtime.Name : DefinitionOwner.Name);
            }

            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public string ItemName()
        {
            return Name;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public string ItemTypeName()
        {
            return GetGridObjectClassName();
        }
        //////////////////////////////////////////////////////////////////////////////////
        public string GetNameForKey(object keyedSearchItem)
        {
            // Keys are matched by reference. The first key maps to the Name member, the second to
            // Description, and any other key to null.
            if (keyedSearchItem == SearchKeys.DPu)
                return "Name";

            if (keyedSearchItem == SearchKeys.DPV)
                return "Description";

            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public string GetDisplayNameForKey(object keyedSearchItem)
        {
            // Returns the same fixed strings as GetNameForKey for the same two keys.
            if (keyedSearchItem == SearchKeys.DPu)
                return "Name";

            if (keyedSearchItem == SearchKeys.DPV)
                return "Description";

            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public string SearchableValueFor(object keyedSearchItem)
        {
            // Returns the current Name or Description value for the same two keys, and null for
            // any other key.
            if (keyedSearchItem == SearchKeys.DPu)
                return Name;

            if (keyedSearchItem == SearchKeys.DPV)
                return Description;

            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public void SubmitToSearch(ISearchSink index, ExperimentRunner searchFilter)
        {
            // The name is always indexed. The description is indexed only when IsOwnedBy accepts
            // the search filter's facility model.
            index.SetSearchItem(this, SearchKeys.DPu, searchFilter);
            if (IsOwnedBy(searchFilter.GetFacilityModel()))
                index.SetSearchItem(this, SearchKeys.DPV, searchFilter);
        }
        //////////////////////////////////////////////////////////////////////////////////
    }
}
