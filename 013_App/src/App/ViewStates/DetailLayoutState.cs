/*
 * Holds one layout string for the detail view and writes or reads it as a Layout value inside a
 * wrapper element.
 */
using Parsing;
using System.Xml;

namespace App.ViewStates
{
    internal class DetailLayoutState
    {
        private string layout;

        public string GetLayout()
        {
            return this.layout;
        }

        public void SetLayout(string value)
        {
            this.layout = value;
        }

        /// <summary>
        /// Whitespace alone counts as no layout, so callers skip saving and restoring it.
        /// </summary>
        public bool HasLayout()
        {
            return !string.IsNullOrWhiteSpace(this.GetLayout());
        }


        /// <summary>
        /// Writes nothing without a layout, so the wrapper element may be absent.
        /// </summary>
        internal void WriteLayout(XmlWriter w)
        {
            if (HasLayout())
            {
                w.WriteStartElement("DevExpressIncantation");
                XmlHelper.B(w, "Layout", GetLayout());
                w.WriteEndElement();
            }
        }

        internal bool ReadLayout(XmlReader r)
        {
            // The result of XmlHelper.A is returned as is; SetLayout is passed as the callback for
            // the Layout value.
            if (XmlHelper.A(r, "DevExpressIncantation", _ => XmlHelper.A(r, "Layout", SetLayout), null))
            {
                return true;
            }
            return false;
        }
    }
}
