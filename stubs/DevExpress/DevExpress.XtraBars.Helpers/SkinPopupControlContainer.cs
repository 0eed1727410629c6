// Stand-in for DevExpress XtraBars.Helpers: SkinPopupControlContainer, a drop-down of the skins (a gallery control of
// the skin names known so far, in one group per category); picking one sets the program's skin.
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.XtraBars.Helpers
{
    public class SkinPopupControlContainer : PopupControlContainer
    {
        private readonly GalleryControl gallery = new GalleryControl { Dock = DockStyle.Fill };

        public SkinPopupControlContainer()
        {
            Controls.Add(gallery);
            Size = new System.Drawing.Size(320, 240);
            gallery.Gallery.ShowGroupCaption = true;
            gallery.Gallery.ItemClick += (sender, e) =>
            {
                if (e.Item.Tag is string skinName)
                    UserLookAndFeel.Default.SetSkinStyle(skinName);
            };
            Fill();
        }

        private void Fill()
        {
            gallery.Gallery.BeginUpdate();
            gallery.Gallery.Groups.Clear();
            var group = new GalleryItemGroup { Caption = "Standard", Tag = SkinCategory.Standard };
            var names = SkinManager.Default.Skins.ToList();
            if (!names.Contains(UserLookAndFeel.Default.ActiveSkinName))
                names.Add(UserLookAndFeel.Default.ActiveSkinName);
            foreach (var name in names)
                group.Items.Add(new GalleryItem { Caption = name, Tag = name });
            gallery.Gallery.Groups.Add(group);
            gallery.Gallery.EndUpdate();
        }
    }

    public static class SkinHelper
    {
        public static void InitSkinPopupMenu(BarLinkContainerItem item)
        {
            foreach (var name in SkinManager.Default.Skins)
            {
                var button = new BarCheckItem { Caption = name, Checked = name == UserLookAndFeel.Default.ActiveSkinName };
                var skinName = name;
                button.ItemClick += (sender, e) => UserLookAndFeel.Default.SetSkinStyle(skinName);
                item.AddItem(button);
            }
        }
    }
}
