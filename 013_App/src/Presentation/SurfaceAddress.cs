/*
 * Identifies one surface of a displayed object by a chain of nested containers, a surface id and
 * an optional decorating material, and saves or loads it as a "Decoration" XML element. WriteXml
 * turns the container chain into a comma-separated list of indices by looking up each container
 * among the components of the context reached so far. ReadXml parses that list, passes it to the
 * model reader along with the container list to fill, and hands the assembled address to a
 * callback. MatchesSubparts compares an address with a container chain by reference.
 */
namespace Presentation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using AgentModel;
    using AgentPopulations;
    using App.Drawing;
    using App.Facility;
    using App.Tokens;
    using Displays;
    using Parsing;
    struct SurfaceAddress
    {
        /// <summary>
        /// A surface id of -1 marks no surface; IsEmpty tests the same three fields and ignores
        /// DynamicPath.
        /// </summary>
        public static readonly SurfaceAddress Empty = new SurfaceAddress()
        {
            Decorator = null,
            Subparts = null,
            SurfaceId = -1
        };
        const string LocalName = "Decoration";
        /// <summary>
        /// Marker codes written before an index that was found in a chart model's primary context
        /// (100) or secondary context (200) rather than in the current context.
        /// </summary>
        public const int ContainerSubpartCode = 100;
        public const int ParentSubpartCode = 200;
        public List<IDisplayContainer> Subparts;
        public int SurfaceId;
        public MaterialBase Decorator;
        public bool DynamicPath;

        public bool IsEmpty => Decorator == null && Subparts == null && SurfaceId == -1;
        public bool MatchesSubparts(IList<IDisplayContainer> subpartList, int surfaceId)
        {
            if (surfaceId != this.SurfaceId) return false;
            // A null or empty argument matches a stored list of zero or one entries, and a stored
            // null or empty list matches an argument of zero or one entries.
            if (((subpartList == null || subpartList.Count == 0) && (this.Subparts != null && this.Subparts.Count > 1)) || (subpartList != null && subpartList.Count > 1 && (this.Subparts == null || this.Subparts.Count == 0))) return false;
            if (subpartList != null)
            {
                // A null stored list counts as zero entries; after this check, entries must be the
                // same references in the same order.
                if (subpartList.Count != (this.Subparts != null ? this.Subparts.Count : 0)) return false;
                for (int i = 0; i < subpartList.Count; i++)
                    if (this.Subparts != null && subpartList[i] != this.Subparts[i]) return false;
            }
            return true;
        }
        public void WriteXml(XmlWriter writer, ModelWriter modelWriter, ChangeKind displayContext)
        {
            writer.WriteStartElement(LocalName);
            if (Subparts != null && Subparts.Count > 0)
            {
                List<int> path = new List<int>();
                // displayTrail is the context whose components the current item is looked up in;
                // subModel is the previous item when that item was a ChartSettings.
                ChangeKind displayTrail = displayContext;
                ChartSettings subModel = null;
                for (int i = 0; i < Subparts.Count; i++)
                {
                    IDisplayContainer item = Subparts[i];
                    // When neither context is known, nothing is written for this item.
                    if (displayTrail != null || subModel != null)
                    {
                        int num = -1;
                        if (displayTrail != null)
                            num = displayTrail.GetComponents().IndexOf(item);
                        // When the item is not found in the current context and the previous item
                        // was a chart, its model's primary view is searched, then its secondary
                        // context; a hit at 3 in the primary view writes "100,3".
                        if (num == -1 && subModel != null)
                        {
                            FacilityModel md = subModel.ObjectInstance.definition as FacilityModel;
                            ObjectView def = md.GetPrimaryContext() as ObjectView;
                            ExternalInfo facDef = md.GetSecondaryContext() as ExternalInfo;
                            if (def != null)
                                num = def.GetComponents().IndexOf(item);
                            if (num != -1)
                            {
                                path.Add(ContainerSubpartCode);
                            }
                            else if (facDef != null)
                            {
                                num = facDef.GetComponents().IndexOf(item);
                                if (num != -1)
                                    path.Add(ParentSubpartCode);
                            }
                        }
                        // An item found nowhere is written as -1.
                        path.Add(num);
                        // A symbol moves the lookup into its definition's graph. A curve writes
                        // the index of the repeat part that contains the next subpart and moves
                        // into that part's context.
                        if (item is IStaticSymbol symbol)
                            displayTrail = symbol.Definition.GetGraph();
                        else if (item is CurveBase co && i + 1 < Subparts.Count)
                        {
                            for (int childIndex = 0; childIndex < co.Decorator.GetRepeatParts().Count; childIndex++)
                            {
                                PathDecorator.RepeatPart surface = co.Decorator.GetRepeatParts()[childIndex];
                                if (surface.GetContext().GetComponents().Contains(Subparts[i + 1]))
                                {
                                    path.Add(childIndex);
                                    displayTrail = surface.GetContext();
                                    break;
                                }
                            }
                        }
                    }
                    // subModel is reset on every item, so the chart fallback applies only to the
                    // item right after a chart.
                    subModel = item as ChartSettings;
                }
                // For example, the path list 2, 100, 3 is written as "2,100,3" in invariant
                // culture.
                if (path.Count > 0)
                    XmlHelper.WriteAttribute(writer, "SurfacePath", string.Join(",", path.ConvertAll(i => i.ToString(CultureInfo.InvariantCulture))));
            }
            XmlHelper.WriteAttribute(writer, "SurfaceId", SurfaceId.ToString(CultureInfo.InvariantCulture));
            XmlHelper.WriteBoolAttribute(writer, "DynamicPath", DynamicPath);
            Decorator?.WriteReference(writer, modelWriter);
            writer.WriteEndElement();
        }
        public static bool ReadXml(XmlReader reader, ModelReader modelReader, Func<ChangeKind> getDisplayContext, Action<SurfaceAddress> setSurfaceAddress)
        {
            List<IDisplayContainer> list = new List<IDisplayContainer>();
            // A missing SurfaceId attribute leaves 0 here, not the -1 used by Empty.
            int surfaceId = 0;
            MaterialBase decorator = null;
            bool dynamicPath = false;
            bool b = XmlHelper.ReadElement(reader, LocalName, r =>
            {
                string s = r.GetAttribute("SurfacePath");
                if (!string.IsNullOrEmpty(s))
                {
                    var split = s.Split(',');
                    List<int> path = new List<int>();
                    foreach (var item in split)
                    {
                        int num = 0;
                        // An entry that does not parse is recorded as 0.
                        int.TryParse(item, NumberStyles.Any, CultureInfo.InvariantCulture, out num);
                        path.Add(num);
                    }
                    // The list is filled only through this call, which also gets the
                    // display-context getter.
                    modelReader.AddScopeItem(path, list, getDisplayContext);
                }
                s = r.GetAttribute("SurfaceId");
                if (!string.IsNullOrEmpty(s))
                {
                    int newValue = 0;
                    if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
                        surfaceId = newValue;
                }
                XmlHelper.ReadBoolAttribute(r, "DynamicPath", value => dynamicPath = value);
            }, r => MaterialBase.ReadReference(r, modelReader, d => decorator = d));
            // The callback runs only when the element was read. The address it gets always has a
            // non-null list, so IsEmpty is false for it.
            if (b)
                setSurfaceAddress(new SurfaceAddress
                {
                    Decorator = decorator,
                    Subparts = list,
                    SurfaceId = surfaceId,
                    DynamicPath = dynamicPath
                });
            return b;
        }
    }
}
