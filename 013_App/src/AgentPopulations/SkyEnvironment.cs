/*
 * Keeps a scene's sky and map settings, pushes them to the owner's scene whenever they change, and
 * saves and loads them as an Environment XML element. The sky is in one of three modes: a static
 * material, a dynamic sky with a cloud cover, or none. Each setter clears the other mode before
 * ApplySky copies the state into the scene. The map setup is looked up by name in MapProviders,
 * and the projection supplies both the sun location and the map projection. Every apply step does
 * nothing while the owner has no scene, so stored state reaches a later scene only through Refresh
 * or another setter.
 */
using System;
using System.Xml;

using App.Adapters;
using AgentModel;
using Parsing;
using AddInContexts;
using AgentStatistics;
using AgentPopulations;
using Displays;
using Engine;

#pragma warning disable IDE1006

namespace AgentPopulations
{
    /// <summary>
    /// Environment defines the skybox and map setup of the scene.
    /// </summary>
    internal class SkyEnvironment
    {
        private readonly ChangeKind owner;
        private bool dayNightCycle;
        /// <summary>
        /// A location to get the sun position from.
        /// </summary>
        private IProjection? projection;
        /// <summary>
        /// The material of a static skybox.
        /// </summary>
        private MaterialBase? staticMaterial;
        /// <summary>
        /// Whether this is dynamic
        /// </summary>
        private bool dynamicSky;
        /// <summary>
        /// Cloud cover of the dynamic sky.
        /// </summary>
        private double cloudCover;
        /// <summary>
        /// The sky type last applied.
        /// </summary>
        private EvlaRex.SkyType skyType;
        /// <summary>
        /// The name of the map setup.
        /// </summary>
        private string? mapSetupName;
        /// <summary>
        /// The map setup found for the name.
        /// </summary>
        private App.ModelHelper.AssetReference? mapSetup;
        protected const string EnvironmentElement = "Environment";
        protected const string SkyboxElement = "Skybox";
        protected const string DynamicSkyboxElement = "DynamicSkybox";
        protected const string CloudCoverAttribute = "CloudCover";
        protected const string DayNightCycleElement = "DayNightCycle";
        protected const string EnabledAttribute = "Enabled";
        protected const string MapSetupElement = "MapSetup";
        protected const string NameAttribute = "Name";

        public SkyEnvironment(ChangeKind aa)
        {
            owner = aa;
        }

        public bool DayNightCycle() => dayNightCycle;

        public void SetDayNightCycle(bool aa) => dayNightCycle = aa;

        public bool HasDynamicSky() => dynamicSky;

        public void SetProjection(IProjection aa)
        {
            projection = aa;
            // A new projection moves the sun location and reprojects the map, so both are
            // reapplied.
            ApplySky();
            ApplyMap();
        }

        public MaterialBase StaticMaterial() => staticMaterial;

        public void SetStaticMaterial(MaterialBase aa)
        {
            staticMaterial = aa;
            // Passing null leaves neither mode set, so the sky falls back to none.
            dynamicSky = false;
            cloudCover = 0;
            ApplySky();
        }

        protected bool IsDynamicSkyActive() => dynamicSky;
        protected double CloudCover() => cloudCover;

        public void SetCloudCover(double ab)
        {
            // A cloud cover of 0 still counts as a dynamic sky, so HasEnvironment reports it and
            // it is saved.
            dynamicSky = true;
            cloudCover = ab;
            staticMaterial = null;
            ApplySky();
        }

        public void ClearSky()
        {
            dynamicSky = false;
            cloudCover = 0;
            staticMaterial = null;
            ApplySky();
        }

        public void ApplySky()
        {
            // Without a scene nothing is applied; the fields keep the state for a later apply.
            if (owner.Scene != null)
            {
                if (dynamicSky)
                {
                    skyType = EvlaRex.SkyType.Dynamic;
                    owner.Scene.Sky.Type = EvlaRex.SkyType.Dynamic;
                    owner.Scene.Sky.CloudCover = this.cloudCover;
                }
                else if (staticMaterial != null)
                {
                    skyType = EvlaRex.SkyType.Static;
                    owner.Scene.Sky.Type = EvlaRex.SkyType.Static;
                    owner.Scene.Sky.SetMaterial(staticMaterial.GetMaterial(owner.Scene.MaterialProvider));
                }
                else if (skyType != EvlaRex.SkyType.None)
                {
                    // The scene is only switched to None when the last applied type was something
                    // else, so repeated applies with no sky leave the scene as it is.
                    skyType = EvlaRex.SkyType.None;
                    owner.Scene.Sky.Type = EvlaRex.SkyType.None;
                }

                if (projection != null)
                {
                    // The location is set on every apply, whichever sky mode is active.
                    owner.Scene?.Sky?.SetLocation(projection.Latitude(), projection.Longitude());
                }
            }
        }

        public void Refresh()
        {
            ApplySky();
            ApplyMap();
        }

        public string? MapSetupName() => mapSetupName;

        public void SetMapSetupName(string? aa)
        {
            if (aa == null)
            {
                // Null clears both the name and the setup, so no MapSetup element is written.
                mapSetupName = null;
                mapSetup = null;
            }
            else
            {
                mapSetupName = aa;
                mapSetup = null;
                string? ab = null;
                // A retired name is replaced by its current key before lookup, so the stored and
                // saved name is the current one. An empty or whitespace name skips the alias
                // table.
                if (!string.IsNullOrWhiteSpace(mapSetupName) && MapProviders.MapQuestAliases.TryGetValue(mapSetupName, out ab))
                {
                    mapSetupName = ab;
                }
                // An unknown name keeps mapSetupName but leaves mapSetup null, so the map gets no
                // setup while the name is still saved.
                MapProviders.Providers().TryGetValue(mapSetupName, out mapSetup);
            }
            ApplyMap();
        }

        private void ApplyMap()
        {
            if (owner.Scene != null && owner.Scene.Map != null)
            {
                // The setup is assigned even when null, which clears any earlier setup on the
                // scene's map.
                owner.Scene.Map.Setup = mapSetup;
                owner.Scene.Map.UpdateProjection(projection);
            }
        }

        public void SetTimeOfDay(CalendarCore aa)
        {
            if (owner.Scene != null && owner.Scene.Sky != null)
            {
                // The cycle flag is pushed together with the time, so a SetDayNightCycle call
                // takes effect on the next time update.
                owner.Scene.Sky.DayNightCycle = dayNightCycle;
                // The hour of day is converted to seconds; for example, hour 6 becomes 6 * 60 * 60
                // = 21600.
                owner.Scene.Sky.SetTime(aa.GetDate(), aa.GetHourOfDay() * 60 * 60);
            }
        }

        public void DisableDayNightCycle()
        {
            if (owner.Scene != null && owner.Scene.Sky != null)
            {
                // Only the scene's flag is cleared. The stored dayNightCycle stays, so the next
                // SetTimeOfDay turns the cycle back on and it is still saved.
                owner.Scene.Sky.DayNightCycle = false;
            }
        }

        /// <summary>
        /// Each frame of a run the sky takes the run clock's time of day; a reset run stops the
        /// day-night cycle.
        /// </summary>
        public void Advance(CalendarCore aa) => SetTimeOfDay(aa);

        public void Reset() => DisableDayNightCycle();

        /// <summary>
        /// The skybox setting: the static material, and setting one in its place.
        /// </summary>
        public MaterialBase GetValue() => StaticMaterial();

        public void SetValue(MaterialBase aa) => SetStaticMaterial(aa);

        /// <summary>
        /// Any one of these makes WriteXml write the element; with a cycle that is off and nothing
        /// else set, nothing is written.
        /// </summary>
        public bool HasEnvironment() => StaticMaterial() != null || IsDynamicSkyActive() || MapSetupName() != null || DayNightCycle();

        public void WriteXml(XmlWriter aa, ModelWriter ab)
        {
            if (this.HasEnvironment())
            {
                aa.WriteStartElement(EnvironmentElement);

                // The setters keep the static and dynamic modes exclusive, so at most one of the
                // two sky elements is written.
                if (StaticMaterial() != null)
                {
                    aa.WriteStartElement(SkyboxElement);
                    StaticMaterial().WriteReference(aa, ab);
                    aa.WriteEndElement();
                }
                else if (IsDynamicSkyActive())
                {
                    aa.WriteStartElement(DynamicSkyboxElement);
                    XmlHelper.WriteFloatAttribute(aa, CloudCoverAttribute, (float)CloudCover());
                    aa.WriteEndElement();
                }

                // Only an enabled cycle is written; an absent element leaves the field false.
                if (DayNightCycle() == true)
                {
                    aa.WriteStartElement(DayNightCycleElement);
                    XmlHelper.WriteBoolAttribute(aa, EnabledAttribute, DayNightCycle());
                    aa.WriteEndElement();
                }

                if (MapSetupName() != null)
                {
                    aa.WriteStartElement(MapSetupElement);
                    XmlHelper.WriteStringAttribute(aa, NameAttribute, MapSetupName());
                    aa.WriteEndElement();
                }

                aa.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader aa, ModelReader ab)
        {
            // Each child of Environment is tried against the four known elements and handled by
            // the same setters the application uses, so each setting is applied to the scene as it
            // is read. The lambda returns false for any other child. Settings absent from the file
            // are not cleared.
            return XmlHelper.ReadElement(aa, EnvironmentElement, null, callback =>
            {
                if (XmlHelper.ReadElement(callback, SkyboxElement, null, bb => MaterialBase.ReadReference(bb, ab, cb => SetStaticMaterial(cb))))
                    return true;
                if (XmlHelper.ReadElement(callback, DynamicSkyboxElement, bb => XmlHelper.ReadAttribute(bb, CloudCoverAttribute, (float cb) => SetCloudCover(cb)), null))
                    return true;
                if (XmlHelper.ReadElement(callback, DayNightCycleElement, bb => XmlHelper.ReadAttribute(bb, EnabledAttribute, (bool cb) => SetDayNightCycle(cb)), null))
                    return true;
                if (XmlHelper.ReadElement(callback, MapSetupElement, bb => XmlHelper.ReadAttribute(bb, NameAttribute, (string cb) => SetMapSetupName(cb)), null))
                    return true;
                return false;
            });
        }
    }
}
