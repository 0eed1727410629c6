/*
 * Holds one layout string for the summary view and writes or reads it as a Layout value inside a
 * wrapper element, in the same format DetailLayoutState uses.
 */
using Parsing;
using System.Xml;

namespace App.ViewStates
{
    internal class SummaryLayoutState
    {
        private string layout;

        public string GetSummaryLayout()
        {
            return this.layout;
        }

        public void SetSummaryLayout(string value)
        {
            this.layout = value;
        }

        /// <summary>
        /// Null, empty or whitespace-only text all count as no layout.
        /// </summary>
        public bool HasSummaryLayout()
        {
            return !string.IsNullOrWhiteSpace(this.GetSummaryLayout());
        }


        /// <summary>
        /// Nothing is written without a layout, so readers must allow the wrapper element to be
        /// absent.
        /// </summary>
        internal void WriteSummaryLayout(XmlWriter w)
        {
            if (HasSummaryLayout())
            {
                w.WriteStartElement("DevExpressIncantation");
                XmlHelper.B(w, "Layout", GetSummaryLayout());
                w.WriteEndElement();
            }
        }

        internal bool ReadSummaryLayout(XmlReader r)
        {
            // XmlHelper.A's result is returned directly, with SetSummaryLayout as the callback for
            // the nested Layout value.
            if (XmlHelper.A(r, "DevExpressIncantation", _ => XmlHelper.A(r, "Layout", SetSummaryLayout), null))
            {
                return true;
            }
            return false;
        }
    }
}
