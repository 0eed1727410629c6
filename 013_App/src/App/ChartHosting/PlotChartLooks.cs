namespace App.ChartHosting
{
    using App;
    using App.ModelHelper;
    using App.Resources;
    using AutoCompleteUi;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// Produces one plot preview for each entry of ChartPalettes.PaletteCombinations, all drawn
    /// from three fixed sample lines.
    /// </summary>
    internal class PlotChartLooks : ILookCollection
    {
        private readonly IPlatformServices platformServices;

        /// <summary>
        /// The services are handed to the plotter that each enumeration of Looks creates.
        /// </summary>
        public PlotChartLooks(IPlatformServices platformServices)
        {
            this.platformServices = platformServices;
        }

        public IEnumerable<ILookPreview> Looks
        {
            get
            {
                global::AgentModel.aKp.a plotter = new global::AgentModel.aKp.a(null, this.platformServices);
                plotter.A(true);
                // The time is captured once, so the setup call before the lines are filled and
                // every call in the loop use the same time value.
                DateTime now = DateTime.Now;
                // This first setup runs with a null palette before any line exists. The loop
                // repeats it with each palette name.
                plotter.SetupPlot(string.Empty, string.Empty, string.Empty, 1, 0, now, null, 1.0, EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
                PlotLineEntry line1 = plotter.GetOrCreatePlotLine(0);
                // Each line gets five points at x = 0, 0.25, 0.5, 0.75 and 1.0, with y between 0
                // and 2. The three lines cross, so all their colours stay visible.
                line1.PlotLine.AddValue(0.0, 0.5);
                line1.PlotLine.AddValue(0.25, 1.0);
                line1.PlotLine.AddValue(0.5, 0.5);
                line1.PlotLine.AddValue(0.75, 1.0);
                line1.PlotLine.AddValue(1.0, 2.0);
                PlotLineEntry line2 = plotter.GetOrCreatePlotLine(1);
                line2.PlotLine.AddValue(0.0, 1.5);
                line2.PlotLine.AddValue(0.25, 0.25);
                line2.PlotLine.AddValue(0.5, 1.5);
                line2.PlotLine.AddValue(0.75, 0.5);
                line2.PlotLine.AddValue(1.0, 0.5);
                PlotLineEntry line3 = plotter.GetOrCreatePlotLine(2);
                line3.PlotLine.AddValue(0.0, 0.0);
                line3.PlotLine.AddValue(0.25, 1.0);
                line3.PlotLine.AddValue(0.5, 1.0);
                line3.PlotLine.AddValue(0.75, 2.0);
                line3.PlotLine.AddValue(1.0, 0.25);
                plotter.d();
                foreach (string paletteName in ChartPalettes.PaletteCombinations)
                {
                    plotter.SetupPlot(string.Empty, string.Empty, string.Empty, 1, 0, now, paletteName, 1.0, EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
                    // The generator size, the bitmap size and the draw rectangle all come from
                    // this one value, which keeps the three in step.
                    int size = 128;
                    // The generator is disposed only when the consumer moves past the yield. The
                    // bitmap goes to the entry.
                    using (IChartImageGenerator generator = plotter.CreateImageGenerator((double) size, (double) size))
                    {
                        Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
                        generator.DrawToBitmap(bitmap, new RectangleF(0f, 0f, (float) size, (float) size), 1.0, 1.0, 1.0);
                        yield return new PlotLookEntry(paletteName, bitmap);
                    }
                }
            }
        }

        private class PlotLookEntry : ILookPreview
        {
            private string lookIndex;
            private Image previewImage;

            public PlotLookEntry(string lookIndex, Image previewImage)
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
