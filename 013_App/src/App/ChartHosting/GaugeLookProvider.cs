/*
 * Turns gauge layouts embedded in the assembly as resources into named looks that can be applied
 * to a gauge control or listed as previews. A subclass picks the gauge kind, the resource prefix
 * that marks its looks and the setup done after loading. The base derives each look's name from
 * its resource name, and it applies a look by clearing the control, adding an empty gauge and
 * restoring the layout over it. Looks applies every look in turn to one temporary control and
 * takes a 128 by 128 snapshot of each.
 */
namespace App.ChartHosting
{
    using App.ModelHelper;
    using DevExpress.XtraGauges.Base;
    using DevExpress.XtraGauges.Core.Model;
    using DevExpress.XtraGauges.Win;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;

    internal abstract partial class GaugeLookProvider<TGauge> : ILookCollection where TGauge : BaseGauge
    {
        private readonly int ownerThreadId;

        public GaugeLookProvider()
        {
            this.ownerThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        protected abstract TGauge CreateEmptyGauge(GaugeControl control);

        private bool IsLookResource(string resourceName)
        {
            return resourceName.StartsWith(this.BaseResourceName);
        }

        private IEnumerable<string> GetLookNames()
        {
            // Names containing ".White" sort first (key -1 against 1), then all sort by full
            // resource name, so prefix + "White.xml" comes before prefix + "Dark.xml".
            return (from name in base.GetType().Assembly.GetManifestResourceNames()
                where this.IsLookResource(name)
                orderby (!name.Contains(".White") ? 1 : -1), name
                select this.GetLookName(name));
        }

        private string GetLookName(string resourceName)
        {
            // The prefix is cut out and the extension dropped, so prefix + "Dark.xml" gives the
            // look name "Dark".
            return System.IO.Path.GetFileNameWithoutExtension(resourceName.Replace(this.BaseResourceName, string.Empty));
        }

        protected abstract string BaseResourceName { get; }

        /// <summary>
        /// Gives the control the look of the given name: its gauges give way to an empty gauge of
        /// this kind, the look's layout is read from its resource (when the assembly holds one)
        /// and the gauge is set up. Returns the gauge the control then shows.
        /// </summary>
        public TGauge A(GaugeControl control, string lookName)
        {
            // Clearing first makes the new empty gauge the only one when no resource matches.
            control.Gauges.Clear();
            TGauge gauge = this.CreateEmptyGauge(control);
            // The first resource under the prefix whose derived name equals lookName is loaded;
            // with no match, the empty gauge is set up as it is.
            string resourceName = base.GetType().Assembly.GetManifestResourceNames()
                .FirstOrDefault(name => this.IsLookResource(name) && this.GetLookName(name) == lookName);
            if (resourceName != null)
            {
                using (System.IO.Stream stream = base.GetType().Assembly.GetManifestResourceStream(resourceName))
                {
                    control.RestoreLayoutFromStream(stream);
                }
                // Restoring the layout can replace the control's gauges, so the gauge is looked up
                // again; the empty one is kept only when no gauge of this kind is left.
                gauge = control.Gauges.OfType<TGauge>().FirstOrDefault() ?? gauge;
            }
            this.SetupGauge(gauge);
            return gauge;
        }

        public IEnumerable<ILookPreview> Looks
        {
            get
            {
                GaugeControl control = new GaugeControl();
                try
                {
                    // ToList applies and images every look inside the try, before the shared
                    // control is disposed. Each image is taken right after its look is applied,
                    // because the next call to A clears the same control.
                    return this.GetLookNames().Select(name =>
                    {
                        this.A(control, name);
                        return new GaugeLookEntry((Image) ((IGaugeContainer) control).GetImage(128, 128), name);
                    }).ToList();
                }
                finally
                {
                    if (control != null)
                    {
                        ((IDisposable) control).Dispose();
                    }
                }
            }
        }

        protected abstract void SetupGauge(TGauge gauge);

        private class GaugeLookEntry : ILookPreview
        {
            private string lookIndex;
            private Image previewImage;

            public GaugeLookEntry(Image previewImage, string lookIndex)
            {
                this.previewImage = previewImage;
                this.lookIndex = lookIndex;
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

namespace App.Resources
{
    using App.ChartHosting;
    using DevExpress.XtraGauges.Core.Model;
    using DevExpress.XtraGauges.Win;
    using DevExpress.XtraGauges.Win.Gauges.Circular;
    using DevExpress.XtraGauges.Win.Gauges.Linear;

    internal class CircleGaugeLookProvider : GaugeLookProvider<CircularGauge>
    {
        protected override CircularGauge CreateEmptyGauge(GaugeControl control)
        {
            CircularGauge gauge = ((GaugeControlBase) control).AddCircularGauge();
            gauge.AddDefaultElements();
            return gauge;
        }

        protected override string BaseResourceName
        {
            get
            {
                return "MibeRix.DevExpressProviders.CircleGaugeLooks.";
            }
        }

        /// <summary>
        /// A second scale, when present, is removed (only the one at index 1), every range bar is
        /// removed, and the first scale's major tickmarks use the general format "{0:g}".
        /// </summary>
        protected override void SetupGauge(CircularGauge gauge)
        {
            if (gauge != null)
            {
                if (gauge.Scales.Count > 1)
                {
                    gauge.Scales.Remove(gauge.Scales[1]);
                }
                while (gauge.RangeBars.Count > 0)
                {
                    gauge.RangeBars.Remove(gauge.RangeBars[0]);
                }
                ((ArcScale) gauge.Scales[0]).MajorTickmark.FormatString = "{0:g}";
            }
        }
    }

    internal class LinearGaugeLookProvider : GaugeLookProvider<LinearGauge>
    {
        protected override LinearGauge CreateEmptyGauge(GaugeControl control)
        {
            LinearGauge gauge = ((GaugeControlBase) control).AddLinearGauge();
            gauge.AddDefaultElements();
            return gauge;
        }

        protected override string BaseResourceName
        {
            get
            {
                return "MibeRix.DevExpressProviders.LinearGaugeLooks.";
            }
        }

        /// <summary>
        /// Works as for circular gauges, except that no scale is removed: all range bars go and the
        /// first scale's major tickmarks use the general format.
        /// </summary>
        protected override void SetupGauge(LinearGauge gauge)
        {
            if (gauge != null)
            {
                while (gauge.RangeBars.Count > 0)
                {
                    gauge.RangeBars.Remove(gauge.RangeBars[0]);
                }
                ((LinearScale) gauge.Scales[0]).MajorTickmark.FormatString = "{0:g}";
            }
        }
    }
}
