/*
 * Models a named camera view sequence: a name, an optional single-character hot key, and an
 * ordered list of entries, each naming a view with a stay time and a transition time. An entry
 * looks up its view name in the owning object view's view list whenever the name is set, which
 * happens on XML reading, on editing and on Refresh. An entry keeps its raw name even when no view
 * matches. The entry list is a BindingList created on first access, so a grid can add, edit and
 * remove entries and can offer the current view names as choices. The sequence is validated
 * through the prompt-validator interface and entries through IDataErrorInfo; XML is written by
 * WriteXml and read back through the static CreateFromXml factories.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using App.Expressions2;
using App.ModelHelper;
using App.Support2;
using App.Tokens;
using Displays;
using Parsing;
using Presentation;
using Resources;
using IInputValidator = LibraryServices.IPromptValidator;

namespace App.Expressions
{
    internal class CameraSequence : IInputValidator
    {
        #region Declarations.

        // Constants for the xml element and attribute names.
        private const string SequenceElementName = "CameraSequence";
        /// <summary>
        /// Wraps the entries inside the sequence element. It is written only when there is at least
        /// one entry.
        /// </summary>
        private const string EntriesElementName = "CameraSequenceEntries";

        /// <summary>
        /// Shared by every entry for view lookups and by Validate for hot-key checks. Entry name
        /// lookups dereference it without a null check, while Validate allows null.
        /// </summary>
        private readonly ObjectView objectView;

        // The name of this sequence.
        private string name;

        // The hotkey used to go to this sequence.
        private string hotKey;

        // The collection of sequence entries for this sequence.
        private CameraSequenceEntryList entries;

        #endregion
        #region Constructors

        /// <summary>
        /// Used by CreateFromXml. Name and hot key stay null until the attributes are read.
        /// </summary>
        internal CameraSequence(ObjectView objectView)
        {
            this.objectView = objectView;
        }

        public CameraSequence(ObjectView objectView, string name, string hotKey)
            : this(objectView)
        {
            this.name = name;
            this.hotKey = hotKey;
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// The name of this named view sequence
        /// </summary>
        [Obfuscation(Exclude = true)]
        [DisplayName("Sequence Name")]
        [Description("The name of this named view sequence")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// The hot key used to go to this named view sequence.
        /// </summary>
        [Obfuscation(Exclude = true)]
        [Description("The key used to go to this named view sequence")]
        public string HotKey
        {
            get
            {
                return hotKey;
            }
            set
            {
                hotKey = value;
            }
        }

        /// <summary>
        /// The entries in this named view sequence.
        /// </summary>
        [Obfuscation(Exclude  = true)]
        [DisplayName("Views")]
        public CameraSequenceEntryList SequenceEntries
        {
            get
            {
                // Created on first access. WriteXml and RefreshEntries touch it, so they create an
                // empty list if none exists yet.
                if (entries == null)
                {
                    entries = new CameraSequenceEntryList(this);
                }
                return entries;
            }
        }

        public override string ToString()
        {
            // Gives "Name (Key)" when a hot key is present and just the name otherwise; a
            // whitespace-only key counts as absent. For example, name "Tour" with key "T" gives
            // "Tour (T)".
            return string.Format(string.IsNullOrWhiteSpace(hotKey) ? "{0}" : "{0} ({1})", name, hotKey);
        }

        public void RefreshEntries()
        {
            // Re-runs each entry's view lookup. An entry whose view was removed loses the view but
            // keeps the name, and an entry naming a newly added view picks it up.
            foreach (CameraSequenceEntry entry in SequenceEntries)
            {
                entry.Refresh();
            }
        }

        // The same refresh under the name the object view calls when named views change.
        public void Refresh() => RefreshEntries();

        #endregion

        #region Serialization

        public void WriteXml(XmlWriter writer, ModelWriter context)
        {
            // Write the starting element for this element
            writer.WriteStartElement(SequenceElementName);

            // Write the object attributes
            XmlHelper.B(writer, "Name", Name);
            XmlHelper.B(writer, "HotKey", HotKey);

            // An empty list writes no entries element.
            if (SequenceEntries.Count > 0)
            {
                writer.WriteStartElement(EntriesElementName);
                foreach (CameraSequenceEntry entry in SequenceEntries)
                {
                    entry.WriteXml(writer, context);
                }
                writer.WriteEndElement();
            }

            // End this element
            writer.WriteEndElement();
        }

        
        public void ReadXml(XmlReader reader, ModelReader context)
        {
            // The first delegate reads Name and HotKey. The second reads the entries element,
            // whose per-entry delegate adds each entry it can build and returns false when none is
            // built.
            XmlHelper.A(reader, SequenceElementName,
                delegate(XmlReader attributeReader)
                {
                    XmlHelper.A(attributeReader, "Name", delegate(string value)
                    {
                        Name = value;
                    });
                    XmlHelper.A(attributeReader, "HotKey", delegate(string value)
                    {
                        HotKey = value;
                    });
                },
                delegate(XmlReader entriesReader)
                {
                    return XmlHelper.A(entriesReader, EntriesElementName,
                        null,
                        delegate(XmlReader entryReader)
                        {
                            // Entries are created against this sequence, so their view lookups use
                            // the same object view.
                            CameraSequenceEntry entry = CameraSequenceEntry.CreateFromXml(reader, context, this);
                            if (entry != null)
                            {
                                SequenceEntries.Add(entry);
                                return true;
                            }
                            return false;
                        });
                });
            return;
        }

        public static CameraSequence CreateFromXml(XmlReader reader, ModelReader context, ObjectView objectView)
        {
            // Returns null without reading anything when the reader is not on a CameraSequence
            // element.
            if (reader.Name == SequenceElementName)
            {
                CameraSequence sequence = new CameraSequence(objectView);
                sequence.ReadXml(reader, context);
                return sequence;
            }
            return null;
        }
        #endregion

        #region Validation

        public bool Validate(string propertyName, string value, ref string errorText, ref object promptDecisionCache)
        {
            // The name must not be null, empty or whitespace.
            if (propertyName == PropertyNameResolver<CameraSequence>.A(nv => nv.Name) && string.IsNullOrWhiteSpace(value))
            {
                errorText = BitmapFactory.Y();
                return false;
            }

            // A non-blank hot key must be a single character, so "AB" fails. A single character is
            // then passed to the object view, and any non-empty label it returns becomes the error
            // text and fails validation.
            if (propertyName == PropertyNameResolver<CameraSequence>.A(nv => nv.HotKey) && !string.IsNullOrWhiteSpace(value))
            {
                if (value.Length > 1)
                {
                    errorText = BitmapFactory.q();
                    return false;
                }

                if (objectView != null)
                {
                    errorText = objectView.GetHotKeyLabel(value);
                    return string.IsNullOrEmpty(errorText);
                }
            }

            // Other properties, a blank hot key, and a single character with no object view all
            // pass.
            return true;
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// One entry in the named view sequence. Think of it as one slide, name of the view, and how long to stay in the view.
        /// </summary>
        public class CameraSequenceEntry : IDataErrorInfo
        {
            #region Declarations.

            private const string EntryElementName = "CameraSequenceEntry";
            private readonly CameraSequence sequence;

            /// <summary>
            /// The resolved view, or null. Only the NamedViewName setter assigns it.
            /// </summary>
            private NamedView namedView;
            /// <summary>
            /// Defaults are 5 seconds on the view and 2 seconds for the transition.
            /// </summary>
            private TimeSpan timeToStay = TimeSpan.FromSeconds(5);

            private TimeSpan timeToNextView = TimeSpan.FromSeconds(2);

            /// <summary>
            /// The raw name as last set. It is kept so that an unresolved name is still saved and
            /// reported by validation.
            /// </summary>
            private string namedViewName;

            #endregion

            #region Constructors
            public CameraSequenceEntry(CameraSequence sequence)
            {
                this.sequence = sequence;
            }

            #endregion

            #region Public methods and Properties.

            /// <summary>
            /// The name of the named view to go to. 
            /// </summary>
            [DisplayName("Named View")]
            [Obfuscation(Exclude = true)][Dorvetec.Containers.SpecialEditor(VisitStage.Member5)]
            public string NamedViewName
            {
                get
                {
                    // Prefers the resolved view's current name, so a renamed view shows its new
                    // name even though namedViewName still holds the old one until the next set.
                    if (namedView != null)
                    {
                        return namedView.Name;
                    }

                    return namedViewName;
                }
                set
                {
                    namedViewName = value;
                    // Takes the first view whose name equals the raw name with a case-sensitive
                    // ordinal comparison, replacing any earlier match. When nothing matches,
                    // namedView becomes null.
                    namedView = sequence.objectView.GetViewList().FirstOrDefault(IsNamedView);
                }
            }

            /// <summary>
            /// Gets whether or not there is a named view already defined for this
            /// name. 
            /// </summary>
            [Browsable(false)]
            public bool HasNamedView => namedView != null;

            /// <summary>
            /// Gets the named view that's assigned to this entry.
            /// </summary>
            [Browsable(false)]
            public CameraSettings NamedViewCamera
            {
                get
                {
                    if (namedView != null)
                    {
                        return namedView.ViewSettings;
                    }

                    return default(CameraSettings);
                }
            }

            /// <summary>
            /// The time that this named view will stay on screen before going to the next or looping back to the start
            /// of the sequece.
            /// </summary>
            [Browsable(false)]
            public TimeSpan TimeToStay
            {
                get
                {
                    return timeToStay;
                }
                set
                {
                    timeToStay = value;
                }
            }

            /// <summary>
            /// Property for getting/setting the time to stay in seconds as a double.
            /// </summary>
            [DisplayName("Seconds To Stay")]
            [Obfuscation(Exclude = true)]
            public double TimeToStayInSeconds
            {
                get
                {
                    return TimeToStay.TotalSeconds;
                }
                set
                {
                    // Negative values are accepted here and flagged by validation. NaN, or a value
                    // outside TimeSpan's range, makes FromSeconds throw.
                    TimeToStay = TimeSpan.FromSeconds(value);
                }
            }

            /// <summary>
            /// The time that the transition to next view takes. 
            /// </summary>
            [Browsable(false)]
            public TimeSpan TimeToNextView
            {
                get
                {
                    return timeToNextView;
                }
                set
                {
                    timeToNextView = value;
                }
            }

            /// <summary>
            /// Property for getting/setting the time to the next view in seconds as a double.
            /// </summary>
            [DisplayName("Seconds To Next View")]
            [Obfuscation(Exclude = true)]
            public double TimeToNextViewInSeconds
            {
                get
                {
                    return TimeToNextView.TotalSeconds;
                }
                set
                {
                    TimeToNextView = TimeSpan.FromSeconds(value);
                }
            }

            /// <summary>
            /// Called when a user changes something and this entry gets change events,
            /// must make sure the named view still exists.
            /// </summary>
            public void Refresh()
            {
                // Assigns the name to itself to re-run the lookup. A resolved view feeds back its
                // current name, so a rename is adopted; an unresolved entry retries its raw name,
                // which a newly added view can then match.
                NamedViewName = NamedViewName;
            }

            #endregion

            #region Serialization Methods.

            public void WriteXml(XmlWriter writer, ModelWriter context)
            {
                writer.WriteStartElement(EntryElementName);

                // Writes the name shown to users, which after a rename is the view's current name.
                XmlHelper.B(writer, "NamedView", NamedViewName);
                XmlHelper.A(writer, "TimeToStay", TimeToStay);
                XmlHelper.A(writer, "TimeToNextView", TimeToNextView);

                writer.WriteEndElement();
            }

            private bool ReadXml(XmlReader reader, ModelReader context)
            {
                // Reads attributes only and passes no child handler.
                return XmlHelper.A(reader, EntryElementName,
                    delegate(XmlReader attributeReader)
                    {
                        XmlHelper.A(attributeReader, "NamedView", delegate(string value)
                        {
                            // Setting the name during reading performs the view lookup
                            // immediately, so the views must already be in the object view's list
                            // for the entry to resolve.
                            NamedViewName = value;
                        });
                        XmlHelper.A(attributeReader, "TimeToStay", delegate(TimeSpan value)
                        {
                            TimeToStay = value;
                        });
                        XmlHelper.A(attributeReader, "TimeToNextView", delegate(TimeSpan value)
                        {
                            TimeToNextView = value;
                        });
                    },
                    null);
            }

            public static CameraSequenceEntry CreateFromXml(XmlReader reader, ModelReader context, CameraSequence sequence)
            {
                if (reader.Name == EntryElementName)
                {
                    CameraSequenceEntry entry = new CameraSequenceEntry(sequence);
                    // An entry is returned whenever the element name matches, whatever ReadXml
                    // reports.
                    entry.ReadXml(reader, context);
                    return entry;
                }
                return null;
            }
            #endregion

            #region Validation

            [Browsable(false)]
            public string Error
            {
                get
                {
                    // Returns the first problem in this order: an unresolved non-blank name, a
                    // negative stay time, a negative transition time. Zero times and a blank name
                    // pass.
                    if (namedView == null && !string.IsNullOrWhiteSpace(namedViewName))
                    {
                        return "No named view defined of this name";
                    }
                    if (TimeToStay < TimeSpan.Zero)
                    {
                        return "Seconds To Stay must be greater than or equal to zero.";
                    }
                    if (TimeToNextView < TimeSpan.Zero)
                    {
                        return "Seconds To Next View must be greater than or equal to zero.";
                    }

                    return null;
                }
            }

            public string this[string columnName]
            {
                get
                {
                    // Applies the same rules as Error, but only to the requested column and with a
                    // shorter message for the times. Other columns return null.
                    if (columnName == PropertyNameResolver<CameraSequenceEntry>.A(r => r.NamedViewName))
                    {
                        if (namedView == null && !string.IsNullOrWhiteSpace(namedViewName))
                        {
                            return "No named view defined of this name";
                        }
                    }
                    else if (columnName == PropertyNameResolver<CameraSequenceEntry>.A(r => r.TimeToStayInSeconds))
                    {
                        if (TimeToStay < TimeSpan.Zero)
                        {
                            return "Value must be greater than or equal to zero.";
                        }
                    }
                    else if (columnName == PropertyNameResolver<CameraSequenceEntry>.A(r => r.TimeToNextViewInSeconds))
                    {
                        if (TimeToNextView < TimeSpan.Zero)
                        {
                            return "Value must be greater than or equal to zero.";
                        }
                    }
                    return null;
                }
            }

            private bool IsNamedView(NamedView view)
            {
                // Exact, case-sensitive comparison against the raw name, not against the displayed
                // one.
                return view.Name == namedViewName;
            }

            #endregion
        }

        /// <summary>
        /// Binding list for one sequence's entries. It gives bound grids view-name choices and a
        /// fixed set of entry properties.
        /// </summary>
        public class CameraSequenceEntryList : BindingList<CameraSequenceEntry>, IValueProvider2, ITypedList
        {
            #region Declarations.

            /// <summary>
            /// Computed once for the entry type and returned for every list and every accessor
            /// path.
            /// </summary>
            private static readonly PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(typeof(CameraSequence.CameraSequenceEntry));
            private readonly CameraSequence sequence;

            #endregion

            #region Constructors

            public CameraSequenceEntryList(CameraSequence sequence)
            {
                this.sequence = sequence;
                AllowNew = true;
                AllowRemove = true;
                AllowEdit = true;
            }

            #endregion

            #region Public Methods and Properties.

            protected override object AddNewCore()
            {
                // New rows get this list's sequence, so their view lookups work, and start with
                // the 5 and 2 second defaults.
                CameraSequenceEntry entry = new CameraSequenceEntry(sequence);
                Add(entry);
                return entry;
            }

            public System.Collections.IList GetValuesFor(string propertyName, object component)
            {
                // Only NamedViewName gets choices: the names of all current views in view-list
                // order, duplicates included. Other properties get null.
                if (propertyName == PropertyNameResolver<CameraSequenceEntry>.A(nvr => nvr.NamedViewName))
                {
                    return sequence.objectView.GetViewList().Select(m => m.Name).ToList();
                }
                return null;
            }

            #endregion

            #region ITypedList Methods

            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                return itemProperties;
            }

            public string GetListName(PropertyDescriptor[] listAccessors)
            {
                return null;
            }

            #endregion
        }

        #endregion
    }
}
