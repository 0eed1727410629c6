using System.IO;
using System.Linq;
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

        /// <summary>The symbol an object of the model shows where it is placed (the external view's symbol, BW).</summary>
        public App.Adapters.SymbolDefinition GetReferenceSymbol() => BW();

        /// <summary>The external view's graphics as the XML they are saved in; empty when there is nothing to save.</summary>
        public string GetViewDefinition() {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                WriteXml(writer, new ModelWriter());
            return text.ToString();
        }

        /// <summary>Reads graphics saved by GetViewDefinition into the external view, resolving them against the model.</summary>
        public void LoadDefinition(string definition, FacilityModel model) {
            if (string.IsNullOrEmpty(definition))
                return;
            using (XmlReader reader = XmlReader.Create(new StringReader(definition), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment })) {
                reader.MoveToContent();
                ReadXml(reader, new ModelReader(model.ModelContext));
            }
        }

        /// <summary>
        /// Where an object of <paramref name="definition"/> stands when placed at
        /// <paramref name="point"/> (a click or a drop): the point itself, since an object's
        /// external view is drawn round the object's location.
        /// </summary>
        public static Engine.Location2 A(FacilityModel definition, Engine.Location2 point) {
            return point;
        }

        private string symbolName;

        /// <summary>The symbol name the external view's property shows: the one set, else the default (aw).</summary>
        public string aL() {
            return string.IsNullOrEmpty(symbolName) ? aw() : symbolName;
        }

        /// <summary>Sets the symbol name the external view's property shows (the value aL reads).</summary>
        public void SetSymbolName(string value) {
            symbolName = value;
        }

        /// <summary>The property's default: the name of the symbol built from the external view's graphics.</summary>
        public string aw() {
            App.Adapters.SymbolDefinition symbol = BW();
            return symbol != null ? symbol.Name : string.Empty;
        }

        /// <summary>
        /// Puts the look an instance of the model shows where it is placed into the external view:
        /// its current symbol, with the instance's surface materials, at the view's origin (the
        /// instance's place).
        /// </summary>
        public void SetFromInstance(AttachedObjectType instance, bool notify) {
            AgentModel.ChartSettings node = ObjectView.FindObjectNode(instance);
            IStaticSymbol look = node != null ? node.CurrentLook : null;
            if (look == null || look.Symbol == null)
                return;
            IStaticSymbol placed = A(new IStaticSymbol(AldaLix.Vector3.ZERO, look.Symbol, this, C()), notify);
            placed.A(look.GetSurfaces().ToList());
        }

        /// <summary>Takes every graphic out of the external view.</summary>
        public void Clear() {
            foreach (IDisplayContainer element in l().ToList())
                Remove(element, false);
            RefreshDisplay();
        }

        /// <summary>Holds change notices and graphic rebuilds while the view is replaced; they are made once the scope is disposed.</summary>
        public System.IDisposable BeginUpdate() {
            return LoadTransaction();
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
