/*
 * Holds an owner's environment settings (either a static skybox material or a dynamic sky with
 * cloud cover, plus a day/night flag, map name and imagery overlay) and pushes them to the object
 * at owner.eDh. Each setter updates the stored state and then reapplies it. Every push is skipped
 * while owner.eDh is null, and Refresh reapplies the stored state later. WriteSky and ReadSky
 * store the same settings as an Environment element with optional Skybox, DynamicSkybox,
 * DayNightCycle and MapSetup children.
 */
using Packaging;
using XmlHelper = Parsing.XmlHelper;
using System;
using System.Xml;
using App.Batching;
using Bindings;
using Charts;
using Elements;
using Curves;
using Display;
using Licensing;
using EvlaRex;
using DisplayObjectBase = AgentPopulations.ChangeKind;

namespace Display
{
    public class SkySettings
    {
        protected const string Environment = "Environment";
        protected const string DynamicSkybox = "DynamicSkybox";
        protected const string DayNightCycle = "DayNightCycle";
        protected const string Skybox = "Skybox";
        protected const string CloudCover = "CloudCover";
        protected const string Enabled = "Enabled";
        protected const string Name = "Name";
        protected const string MapSetup = "MapSetup";
        /// <summary>
        /// Read again on every apply, so settings made before eDh exists take effect on a later
        /// Refresh.
        /// </summary>
        private readonly DisplayObjectBase owner;
        private bool dayNightEnabled;
        private ImageryOverlay overlay;
        private FlowMaterial staticSkyMaterial;
        private bool isDynamic;
        private double cloudCoverLevel;
        /// <summary>
        /// Last sky type pushed, so that None is pushed only when another type was applied before.
        /// </summary>
        private SkyType appliedSkyType;
        private string mapName;
        /// <summary>
        /// Provider entry for mapName, or null when that name, after alias mapping, is not in
        /// MapProviders.Providers.
        /// </summary>
        private NameSet mapProvider;
        internal SkySettings(DisplayObjectBase owner)
        {
            this.owner = owner;
        }

        public bool DayNightEnabled
        {
            get { return this.dayNightEnabled; }
            set { this.dayNightEnabled = value; }
        }

        public bool IsDynamic
        {
            get { return this.isDynamic; }
        }

        public void SetOverlay(ImageryOverlay imageryOverlay)
        {
            this.overlay = imageryOverlay;
            this.ApplySky();
            this.UpdateMapView();
        }

        public FlowMaterial StaticSkyMaterial
        {
            get { return this.staticSkyMaterial; }
        }

        /// <summary>
        /// Static and dynamic sky exclude each other: a material turns dynamic mode off and zeroes
        /// cloud cover, and SetDynamicCloudCover drops the material.
        /// </summary>
        public void SetStaticMaterial(FlowMaterial material)
        {
            this.staticSkyMaterial = material;
            this.isDynamic = false;
            this.cloudCoverLevel = 0.0d;
            this.ApplySky();
        }

        protected bool HasDynamicSky
        {
            get { return this.isDynamic; }
        }

        protected double CloudCoverLevel
        {
            get { return this.cloudCoverLevel; }
        }

        public void SetDynamicCloudCover(double d)
        {
            this.isDynamic = true;
            this.cloudCoverLevel = d;
            this.staticSkyMaterial = null;
            this.ApplySky();
        }

        public void ClearDynamicSky()
        {
            this.isDynamic = false;
            this.cloudCoverLevel = 0.0d;
            this.staticSkyMaterial = null;
            this.ApplySky();
        }

        /// <summary>
        /// Dynamic mode wins: it pushes the type and the cloud cover level. Otherwise a material
        /// pushes Static and the result of staticSkyMaterial.a(eDh.p()). With neither, None is
        /// pushed once. The overlay, when set, is pushed after the sky on every call.
        /// </summary>
        public void ApplySky()
        {
            if (this.owner.eDh != null)
            {
                if (this.isDynamic)
                {
                    this.appliedSkyType = SkyType.Dynamic;
                    this.owner.eDh.Q().A(SkyType.Dynamic);
                    this.owner.eDh.Q().A(this.cloudCoverLevel);
                }
                else if (this.staticSkyMaterial != null)
                {
                    this.appliedSkyType = SkyType.Static;
                    this.owner.eDh.Q().A(SkyType.Static);
                    this.owner.eDh.Q().A(this.staticSkyMaterial.a(this.owner.eDh.p()));
                }
                else if (this.appliedSkyType != SkyType.None)
                {
                    this.appliedSkyType = SkyType.None;
                    this.owner.eDh.Q().A(SkyType.None);
                }
                if (this.overlay != null)
                {
                    this.owner.eDh?.Q()?.A(this.overlay.a(), this.overlay.B());
                }
            }
        }

        public void Refresh()
        {
            this.ApplySky();
            this.UpdateMapView();
        }

        public string MapName
        {
            get { return this.mapName; }
        }

        /// <summary>
        /// Example: "MapQuest Open Hybrid" is stored as "ArcGIS World Street Map" and that provider
        /// is looked up, while an unknown name is kept as given with a null provider. Null clears
        /// both. Reading Providers builds the default table on first use if Initialize has not run.
        /// </summary>
        public void SetMapName(string str)
        {
            if (str == null)
            {
                this.mapName = null;
                this.mapProvider = null;
            }
            else
            {
                this.mapName = str;
                this.mapProvider = null;
                string str2 = null;
                if (!string.IsNullOrWhiteSpace(this.mapName) && MapProviders.MapQuestAliases.TryGetValue(this.mapName, out str2))
                {
                    this.mapName = str2;
                }
                MapProviders.Providers.TryGetValue(this.mapName, out this.mapProvider);
            }
            UpdateMapView();
        }

        /// <summary>
        /// Runs only when both eDh and its q() result exist, and a null provider or overlay is
        /// passed on as it is.
        /// </summary>
        private void UpdateMapView()
        {
            if (this.owner.eDh != null && this.owner.eDh.q() != null)
            {
                this.owner.eDh.q().A(this.mapProvider);
                this.owner.eDh.q().A(this.overlay);
            }
        }

        /// <summary>
        /// The second value is d() multiplied by 60 * 60, so 1.5 becomes 5400.
        /// </summary>
        public void ApplyTimeSettings(TimeZoneSetting timeSettings)
        {
            if (this.owner.eDh != null && this.owner.eDh.Q() != null)
            {
                this.owner.eDh.Q().A(this.dayNightEnabled);
                this.owner.eDh.Q().A(timeSettings.e(), timeSettings.d() * 60.0d * 60.0d);
            }
        }

        /// <summary>
        /// Uses the same Q().A(bool) call that ApplyTimeSettings uses for the day/night flag but
        /// leaves DayNightEnabled unchanged, so a later ApplyTimeSettings sends the stored flag
        /// again.
        /// </summary>
        public void DisableSkyLighting()
        {
            if (this.owner.eDh != null && this.owner.eDh.Q() != null)
            {
                this.owner.eDh.Q().A(false);
            }
        }

        /// <summary>
        /// Decides whether WriteSky emits an Environment element at all. Day/night on its own is
        /// enough, so that flag is kept on save even when there is no sky or map.
        /// </summary>
        public bool HasAnyContent
        {
            get { return StaticSkyMaterial != null || HasDynamicSky || MapName != null || DayNightEnabled; }
        }

        /// <summary>
        /// The material takes precedence over dynamic sky, matching the setters. Cloud cover is
        /// narrowed to float. A false day/night flag is saved by leaving the element out, so
        /// reading leaves DayNightEnabled untouched.
        /// </summary>
        internal void WriteSky(XmlWriter xmlWriter, ItemWriter itemWriter)
        {
            if (HasAnyContent)
            {
                xmlWriter.WriteStartElement(Environment);
                if (StaticSkyMaterial != null)
                {
                    xmlWriter.WriteStartElement(Skybox);
                    StaticSkyMaterial.b(xmlWriter, itemWriter);
                    xmlWriter.WriteEndElement();
                }
                else if (HasDynamicSky)
                {
                    xmlWriter.WriteStartElement(DynamicSkybox);
                    XmlHelper.A(xmlWriter, CloudCover, (float) CloudCoverLevel);
                    xmlWriter.WriteEndElement();
                }
                if (DayNightEnabled)
                {
                    xmlWriter.WriteStartElement(DayNightCycle);
                    XmlHelper.a(xmlWriter, Enabled, DayNightEnabled);
                    xmlWriter.WriteEndElement();
                }
                if (MapName != null)
                {
                    xmlWriter.WriteStartElement(MapSetup);
                    XmlHelper.B(xmlWriter, Name, MapName);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Routes each child of Environment to the same setters used at run time, which reapply the
        /// sky or map at once; if both Skybox and DynamicSkybox appear, the later one decides the
        /// mode. The handler returns false for any other child.
        /// </summary>
        internal bool ReadSky(XmlReader xmlReader, ItemReader itemReader)
        {
            return XmlHelper.A(xmlReader, Environment, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(reader =>
            {
                if (XmlHelper.A(reader, Skybox, (XmlHelper.ElementReadAction)null,
                    new XmlHelper.ElementHandler(skyboxReader => FlowMaterial.A(skyboxReader, itemReader, new Action<FlowMaterial>(material => this.SetStaticMaterial(material))))))
                {
                    return true;
                }
                if (XmlHelper.A(reader, DynamicSkybox,
                    new XmlHelper.ElementReadAction(dynamicReader => XmlHelper.A(dynamicReader, CloudCover, new Action<float>(value => this.SetDynamicCloudCover(value)))),
                    (XmlHelper.ElementHandler)null))
                {
                    return true;
                }
                if (XmlHelper.A(reader, DayNightCycle,
                    new XmlHelper.ElementReadAction(dayNightReader => XmlHelper.A(dayNightReader, Enabled, new Action<bool>(value => this.DayNightEnabled = value))),
                    (XmlHelper.ElementHandler)null))
                {
                    return true;
                }
                if (XmlHelper.A(reader, MapSetup,
                    new XmlHelper.ElementReadAction(mapReader => XmlHelper.A(mapReader, Name, new Action<string>(value => this.SetMapName(value)))),
                    (XmlHelper.ElementHandler)null))
                {
                    return true;
                }
                return false;
            }));
        }
    }
}
