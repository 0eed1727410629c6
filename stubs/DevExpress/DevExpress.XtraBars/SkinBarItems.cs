// Stand-in for DevExpress XtraBars: SkinDropDownButtonItem, a ribbon button dropping down the skin gallery, and
// SkinPaletteRibbonGalleryBarItem, a ribbon gallery of the active skin's SVG palettes; picking one sets the program's
// skin or palette.
using System;
using System.Linq;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraBars.Helpers;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.XtraBars
{
    public class SkinDropDownButtonItem : BarButtonItem
    {
        public SkinDropDownButtonItem()
        {
            ButtonStyle = BarButtonStyle.DropDown;
            ActAsDropDown = true;
            DropDownControl = new SkinPopupControlContainer();
        }
    }

    public class SkinPaletteRibbonGalleryBarItem : RibbonGalleryBarItem
    {
        public SkinPaletteRibbonGalleryBarItem()
        {
            Gallery.ItemClick += (sender, e) =>
            {
                if (e.Item.Tag is string paletteName)
                    UserLookAndFeel.Default.SetSkinStyle(UserLookAndFeel.Default.ActiveSkinName, paletteName);
            };
            UserLookAndFeel.Default.StyleChanged += (sender, e) => Fill();
            Fill();
        }

        /// <summary>One item per palette of the skin in force, so the gallery follows skin changes.</summary>
        private void Fill()
        {
            Gallery.BeginUpdate();
            Gallery.Groups.Clear();
            var group = new GalleryItemGroup { Caption = UserLookAndFeel.Default.ActiveSkinName };
            foreach (var palette in CommonSkins.GetSkin(UserLookAndFeel.Default).CustomSvgPalettes.Keys.OrderBy(name => name, StringComparer.Ordinal))
                group.Items.Add(new GalleryItem { Caption = palette, Tag = palette });
            Gallery.Groups.Add(group);
            Gallery.EndUpdate();
        }
    }
}
