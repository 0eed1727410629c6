// Stand-in for DevExpress Utils: ImageCollection, a list of images that editors pick from by index.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Utils
{
    public class ImageCollection : Component, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }

        public ImageCollection() { }

        public ImageCollection(IContainer container) : this()
        {
            container?.Add(this);
        }

        public List<Image> Images { get; } = new List<Image>();
        public Size ImageSize { get; set; } = new Size(16, 16);

        public void AddImage(Image image) => Images.Add(image);

        public Image this[int index] => index >= 0 && index < Images.Count ? Images[index] : null;

        public static Image GetImageListImage(object images, int index)
        {
            if (images is ImageCollection collection)
                return collection[index];
            if (images is System.Windows.Forms.ImageList list && index >= 0 && index < list.Images.Count)
                return list.Images[index];
            return null;
        }
    }
}
