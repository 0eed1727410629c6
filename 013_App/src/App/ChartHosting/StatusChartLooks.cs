/*
 * Lists one preview per palette combination for status charts by drawing a 128 by 128 bar chart
 * once per palette. The data is two points on the same argument "A" with values 1 and 2 in
 * different series, so every image shows the same two bars and only the palette differs.
 */
namespace App.ChartHosting
{
    using App.ModelHelper;
    using App.Resources;
    using AutoCompleteUi;
    using EvlaRex.StatusObjects.DataSource;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;

    internal class StatusChartLooks : ILookCollection
    {
        public IEnumerable<ILookPreview> Looks
        {
            get
            {
                // No callback is given; the previews only need images.
                StatusChartModel model = new StatusChartModel(null);
                DataPoint first = new DataPoint();
                first.Series = "Series1";
                first.Argument = "A";
                first.Value = 1.0;
                model.AddData(first);
                DataPoint second = new DataPoint();
                second.Series = "Series2";
                second.Argument = "A";
                second.Value = 2.0;
                model.AddData(second);
                foreach (string paletteName in ChartPalettes.PaletteCombinations)
                {
                    // Every setting except the palette stays the same on each pass: bar type,
                    // string arguments and an empty title.
                    model.SetupChart(string.Empty, paletteName, false, false, 1.0, EvlaRex.StatusChartType.Bar, EvlaRex.StatusChartArgumentType.String, null, null, null, "Argument", "Value", EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
                    using (IChartImageGenerator generator = model.CreateImageGenerator(128.0, 128.0))
                    {
                        Bitmap bitmap = new Bitmap(128, 128, PixelFormat.Format32bppArgb);
                        generator.DrawToBitmap(bitmap, new RectangleF(0f, 0f, 128f, 128f), 1.0, 1.0, 1.0);
                        // Each bitmap is drawn only when the caller asks for the next look, and
                        // its generator is disposed when the caller moves on.
                        yield return new StatusLookEntry(paletteName, bitmap);
                    }
                }
            }
        }

        private class StatusLookEntry : ILookPreview
        {
            private string lookIndex;
            private Image previewImage;

            public StatusLookEntry(string lookIndex, Image previewImage)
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
