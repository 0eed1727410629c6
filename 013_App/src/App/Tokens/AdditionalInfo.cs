/*
 * Holds a facility's dashboard graphics in one host object kept as the facility's tertiary
 * context. Loading from XML reuses that host or creates and registers it, and the host exposes the
 * root run space while a runtime is active.
 */
using System.Xml;
using System.Collections.Generic;
using App.Facility;
using App.Drawing;
using AldaLix;
using App.Model2;
using PropertyGrid;
using AgentPopulations;
using Displays;

namespace App.Tokens {
    internal class AdditionalInfo : ObjectHost, IErrorTracker, IRunSpaceHost {

        public AdditionalInfo(FacilityModel facility, ISelectionHandler selectionHandler) : base(facility, selectionHandler) { }

        /// <summary>
        /// Binds the new queue to this host and passes it to A with the register flag.
        /// </summary>
        public override QueueShape CreateQueue(List<Vector3> points, bool register) {
            return A(new QueueShape(points, (ObjectHost)this), register);
        }

        public ObjectRunSpace ObjectRunSpace {
            get {
                // Yields null when no runtime is active, so callers must check before use.
                if (X().IsRuntimeActive())
                    return X().Runtime.DtE.GetRootRunSpace();
                return null;
            }
        }

        /// <summary>Whether the dashboard holds any graphic, so it can be shown as the object's result document.</summary>
        public bool m() => l().Count > 0;

        /// <summary>
        /// Mutable; ElementName reads it on each access, so reassigning it renames the saved
        /// element.
        /// </summary>
        public static string DashboardLabel = "Dashboard";

        /// <summary>The element the dashboard's graphics are saved under.</summary>
        public static string ElementName => DashboardLabel;

        public static AdditionalInfo FromXml(XmlReader reader, ModelReader modelReader, FacilityModel facility) {
            return ReadFromXml(reader, modelReader, facility);
        }

        public static AdditionalInfo ReadFromXml(XmlReader reader, ModelReader modelReader, FacilityModel facility) {
            // Any other element returns null without reading from the reader.
            if (reader.Name == GraphicsElementName) {
                // Reusing the facility's existing host keeps one dashboard host per facility
                // across repeated elements.
                AdditionalInfo info = facility.GetTertiaryContext() as AdditionalInfo;
                if (info == null) {
                    info = new AdditionalInfo(facility, null);
                    facility.SetTertiaryContext(info);
                }
                ((GraphicsContainer)info).ReadXml(reader, modelReader);
                return info;
            }
            return null;
        }
    }
}
