/*
 * A named view holds a name, an optional one-character hot key and camera settings for an
 * ObjectView, and lists show it as its name with the hot key in brackets. It is written as a
 * NamedView element with Name and HotKey attributes and the camera settings inside, and Read
 * rebuilds a view from such an element. Validate checks edits of the name and the hot key, asking
 * the ObjectView about hot keys.
 */
using System.ComponentModel;
using System.Reflection;
using System.Xml;

using App.ModelHelper;
using App.Tokens;

using Parsing;

using Presentation;

using Resources;
using IInputValidator = LibraryServices.IPromptValidator;

namespace Displays
{
    internal class NamedView : IInputValidator
    {
        private readonly ObjectView view;

        internal NamedView(ObjectView view)
        {
            this.view = view;
        }
        public NamedView(ObjectView view, string name, CameraSettings viewSettings, string hotkey)
            : this(view)
        {
            this.name = name;
            this.viewSettings = viewSettings;
            hotKey = hotkey;
        }

        private string name;
        /// <summary>The name of the named view</summary>
        [Obfuscation(Exclude = true)]
        [Description("The name of this named view")]
        public string Name
        {
            get { return name; }
            set
            {
                if (value == name)
                {
                    return;
                }

                name = value;
                view.OnViewDeleted(this);
            }
        }

        private string hotKey;

        /// <summary>The key used to go to this named view</summary>
        [Obfuscation(Exclude = true)]
        [Description("The key used to go to this named view")]
        public string HotKey
        {
            get { return hotKey; }
            set { hotKey = value; }
        }

        private CameraSettings viewSettings;

        /// <summary>The camera settings of this named view</summary>
        [Browsable(false)]
        public CameraSettings ViewSettings
        {
            get { return viewSettings; }
            set { viewSettings = value; }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example, the name Top with hot key T shows as Top (T), while an empty or blank
            // hot key shows Top alone.
            return string.Format(string.IsNullOrWhiteSpace(hotKey) ? "{0}" : "{0} ({1})", name, hotKey);
        }

        private const string ElementName = "NamedView";

        public void WriteXml(XmlWriter writer, ModelWriter context)
        {
            writer.WriteStartElement(ElementName);
            XmlHelper.B(writer, "Name", Name);
            XmlHelper.B(writer, "HotKey", HotKey);
            ViewSettings.WriteXml(writer);
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader, ModelReader context)
        {
            // Name and HotKey come from attributes. Each child element is offered to a fresh
            // camera settings value, and only a child that value reads replaces ViewSettings, so
            // the last such child wins.
            XmlHelper.A(reader, ElementName,
                attributes =>
                {
                    XmlHelper.A(reader, "Name", value => Name = value);
                    XmlHelper.A(reader, "HotKey", value => HotKey = value);
                },
                element =>
                {
                    CameraSettings settings = default(CameraSettings);
                    if (settings.ReadXml(reader))
                    {
                        ViewSettings = settings;
                        return true;
                    }
                    return false;
                }
            );
        }

        public static NamedView Read(XmlReader reader, ModelReader context, ObjectView view)
        {
            // Any other element gives null and leaves the reader where it is.
            if (reader.Name == ElementName)
            {
                NamedView namedView = new NamedView(view);
                namedView.ReadXml(reader, context);
                return namedView;
            }
            else
            {
                return null;
            }
        }

        public bool Validate(string propertyName, string currentText, ref string errorText, ref object promptDecisionCache)
        {
            // A blank name is rejected with an error text, while a blank hot key passes, since the
            // hot key check below runs only for non-blank text.
            if (propertyName == PropertyNameResolver<NamedView>.A<string>(nv => nv.Name) && string.IsNullOrWhiteSpace(currentText))
            {
                errorText = BitmapFactory.Y();
                return false;
            }
            if (propertyName == PropertyNameResolver<NamedView>.A<string>(nv => nv.HotKey) && !string.IsNullOrWhiteSpace(currentText))
            {
                // A hot key longer than one character is rejected, so AB fails. A single character
                // passes only when the view's GetHotKeyLabel returns empty text for it; with no
                // view, any single character passes.
                if (currentText.Length > 1)
                {
                    errorText = BitmapFactory.q();
                    return false;
                }
                else if (view != null)
                {
                    errorText = view.GetHotKeyLabel(currentText);
                    return string.IsNullOrEmpty(errorText);
                }
            }
            return true;
        }
    }
}
