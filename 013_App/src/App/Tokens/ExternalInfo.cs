using System.Xml;
using App.Facility;
using App.Drawing;
using PropertyGrid;
using AgentPopulations;
using Displays;

namespace App.Tokens {
    /// <summary>
    /// The graphics of a facility model's external view: how an object of the model looks where it
    /// is placed in another model. It is the model's secondary context, beside the facility view's
    /// graphics (the primary) and the dashboard's (the tertiary, AdditionalInfo).
    /// </summary>
    internal class ExternalInfo : ObjectHost, IErrorTracker {

        public ExternalInfo(FacilityModel facility, ISelectionHandler selectionHandler) : base(facility, selectionHandler) { }

        private ObjectSelection symbolObjects;

        /// <summary>The symbol objects shown for the external view, with the one selected; made on first use.</summary>
        public ObjectSelection ak() {
            if (symbolObjects == null)
                symbolObjects = new ObjectSelection(X(), this);
            return symbolObjects;
        }

        /// <summary>The symbol built from the external view's graphics.</summary>
        public App.Adapters.SymbolDefinition BW() {
            return GetCurrentSymbol();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && symbolObjects != null) {
                symbolObjects.Dispose();
                symbolObjects = null;
            }
            base.Dispose(disposing);
        }

        public static ExternalInfo FromXml(XmlReader reader, ModelReader modelReader, FacilityModel facility) {
            if (reader.Name == GraphicsElementName) {
                // Reuse the facility's existing instance so loading a file never adds a second
                // one; a new one is created and set only when none exists.
                ExternalInfo info = facility.GetSecondaryContext() as ExternalInfo;
                if (info == null) {
                    info = new ExternalInfo(facility, null);
                    facility.SetSecondaryContext(info);
                }
                ((GraphicsContainer)info).ReadXml(reader, modelReader);
                return info;
            }
            // Any other element name yields null without advancing the reader.
            return null;
        }
    }
}
