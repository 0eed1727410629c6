/*
 * Lists one preview per chart palette by drawing a fixed five-slice pie (values 5, 10, 15, 30 and
 * 50) with labels shown and no legend, once for each palette name. One pie model is built and
 * reused, and only its palette changes between images. Previews are produced lazily: each is
 * rendered into a new 128 by 128 ARGB bitmap only when the enumeration reaches it.
 */
namespace App.ChartHosting
{
    using App.ModelHelper;
    using App.Resources;
    using AutoCompleteUi;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;

    internal class PieChartLooks : ILookCollection
    {
        public IEnumerable<ILookPreview> Looks
        {
            get
            {
                PieChartModel pie = new PieChartModel(null);
                pie.GetOrCreatePieSlice(0).Slice.Value = 5.0;
                pie.GetOrCreatePieSlice(1).Slice.Value = 10.0;
                pie.GetOrCreatePieSlice(2).Slice.Value = 15.0;
                pie.GetOrCreatePieSlice(3).Slice.Value = 30.0;
                pie.GetOrCreatePieSlice(4).Slice.Value = 50.0;
                pie.ShowLabels();
                foreach (string paletteName in ChartPalettes.PaletteNames)
                {
                    // An empty title, no legend and scale 1 keep every preview the same except for
                    // the palette.
                    pie.SetupPie(string.Empty, paletteName, false, 1.0);
                    using (IChartImageGenerator generator = pie.CreateImageGenerator(128.0, 128.0))
                    {
                        Bitmap bitmap = new Bitmap(128, 128, PixelFormat.Format32bppArgb);
                        generator.DrawToBitmap(bitmap, new RectangleF(0f, 0f, 128f, 128f), 1.0, 1.0, 1.0);
                        // The yield sits inside the using, so the generator stays alive until the
                        // caller asks for the next look.
                        yield return new PieLookEntry(paletteName, bitmap);
                    }
                }
            }
        }

        private class PieLookEntry : ILookPreview
        {
            private string lookIndex;
            private Image previewImage;

            public PieLookEntry(string lookIndex, Image previewImage)
            {
                this.lookIndex = lookIndex;
                this.previewImage = previewImage;
            }

            public string LookIndex
            {
                get
                {
                    return this.lookIndex;
                }
            }

            public Image PreviewImage
            {
                get
                {
                    return this.previewImage;
                }
            }
        }
    }
}
