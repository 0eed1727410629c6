/*
 * Materials defined only by one color, shared so that each color gets a single instance per model
 * context. GetOrCreate fetches a per-context dictionary from the context, which builds it on first
 * request with the static factory, and fills it lazily. CreateMaterial hands the stored color to
 * the graphics factory, and the thumbnail and icon are solid fills of that color. The name and
 * description are the color's name, renaming is refused, and XML persistence adds a "Color"
 * attribute after the base attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using PropertyGrid;

using AldaLix;

using AgentPopulations;

using AgentStatistics;

using App.Model;
using App.ModelHelper;

using Displays;

using Parsing;

using Presentation;

namespace App.Drawing
{
    //DorvetecSchema: Element <ColorMaterial><Color type="Color"/></ColorMaterial>
    internal class ColorMaterial : MaterialBase
	{
	    internal const string colorMaterialElementName = "ColorMaterial";

        /// <summary>
        /// Static so one delegate is shared; it is handed to the context lookup in GetOrCreate as
        /// the way to build an empty cache for a context that has none yet.
        /// </summary>
        private static readonly Func<ModelContext, Dictionary<Color, ColorMaterial>> cacheFactory = _ => new Dictionary<Color, ColorMaterial>();
        private Color materialColor;

	    public static ColorMaterial GetOrCreate(Color color, ModelContext context)
	    {
	        var cache = context.A<Dictionary<Color, ColorMaterial>>(ModelContext.ModelKeys.dQw, cacheFactory);

	        ColorMaterial result;
	        // Keys use System.Drawing.Color equality, which compares name and state as well as
	        // ARGB, so Color.Red and Color.FromArgb(255, 0, 0) give two separate cached materials.
	        if (!cache.TryGetValue(color, out result))
	        {
	            result = new ColorMaterial(color);
	            cache[color] = result;
	        }
	        return result;
	    }

        public ColorMaterial(Color color)
        {
            materialColor = color;
        }

        public Color GetColor()
        {
            return materialColor;
        }

        internal override IMaterial CreateMaterial(IMaterialFactory graphics)
        {
            return graphics.CreateColorMaterial(materialColor);
        }

        public override string Name
        {
            get
            {
                return materialColor.Name;
            }
        }

        public override string Description
        {
            get
            {
                return materialColor.Name;
            }
        }

        public override Image GetOrCreateThumbnail(IHostProvider d, int width, int height)
        {
            // Each call allocates a new bitmap of the requested size filled edge to edge with the
            // color, and the caller receives it.
            var img = new Bitmap(width, height);
            using (var g = Graphics.FromImage(img))
            using (Brush cbrush = new SolidBrush(materialColor))
            {
                g.FillRectangle(cbrush, new Rectangle(0, 0, width, height));
            }
            return img;
        }

        public override string ObjectType
        {
            get
            {
                return null;
            }
        }

        public override Image Icon
        {
            get
            {
                // Builds a fresh 32 by 32 bitmap on every read; no host provider is passed.
                return GetOrCreateThumbnail(d: null, 32, 32);
            }
        }

        public override void Rename(string newName)
        {
            // Can't rename a builtin.
        }

        public override bool CanRenameTo(string strName, ref string errorMessage)
        {
            // Always refuses, filling the message from BitmapFactory.P so the caller has text to
            // show.
            errorMessage = BitmapFactory.P();
            return false;
        }

        public override GridItemList GetGridPropertyItemList(GridItemList itemList, PropertyGridContext provider)
        {
            return itemList;
        }

        internal override string XmlElementName
        {
            get
            {
                return colorMaterialElementName;
            }
        }

        protected internal override bool IsAlreadyDefined
        {
            get
            {
                // A material made with Color.Empty reports itself as not yet defined; any other
                // color, named or not, counts as defined.
                return materialColor != Color.Empty;
            }
        }

        internal override void WriteAttributesToXml(XmlWriter xml)
        {
            // Base attributes are written first and read first, so writing and reading keep the
            // same order.
            base.WriteAttributesToXml(xml);
            XmlHelper.A(xml, "Color", materialColor);
        }

        internal override void ReadAttributesFromXml(XmlReader xml)
        {
            base.ReadAttributesFromXml(xml);
            XmlHelper.A(xml, "Color", (Color v) => materialColor = v);
        }
    }
}
