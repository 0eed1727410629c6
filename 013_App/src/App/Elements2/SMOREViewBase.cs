using System.Collections.Generic;
using App.ListViews;
using App.Model;
using App.ViewStates;

namespace App.Elements2
{
    /// <summary>
    /// Base of the views that show results as SMORE plots (box, whiskers and confidence intervals
    /// per result): the plot the view draws on, the name its saved state goes under, and the
    /// selection it offers.
    /// </summary>
    internal abstract class SMOREViewBase : ISelectionProvider, IPlotOptions
    {
        /// <summary>
        /// The parts of a SMORE plot a point on the chart can belong to.
        /// </summary>
        public enum ChartSeriesKey
        {
            MinMax,
            TopBox,
            BottomBox,
            Mean,
            UpperConfidenceInterval,
            LowerConfidenceInterval,
            MeanConfidenceInterval,
            ExpectedValue
        }

        /// <summary>
        /// The plot's options, or null while no plot is attached.
        /// </summary>
        protected abstract IPlotOptions SMOREView { get; }

        // The plot's options, as the view commands read and set them on the active plot view.
        public bool ShowLinesBetweenMeans { get => SMOREView.ShowLinesBetweenMeans; set => SMOREView.ShowLinesBetweenMeans = value; }

        public bool ShowConfidenceIntervals { get => SMOREView.ShowConfidenceIntervals; set => SMOREView.ShowConfidenceIntervals = value; }

        public bool ShowObservations { get => SMOREView.ShowObservations; set => SMOREView.ShowObservations = value; }

        public bool ShowBounds { get => SMOREView.ShowBounds; set => SMOREView.ShowBounds = value; }

        public bool ShowHistogram { get => SMOREView.ShowHistogram; set => SMOREView.ShowHistogram = value; }

        public bool ShowExpectedValue { get => SMOREView.ShowExpectedValue; set => SMOREView.ShowExpectedValue = value; }

        public bool ShowDescription { get => SMOREView.ShowDescription; set => SMOREView.ShowDescription = value; }

        public bool ShowSMORERotated { get => SMOREView.ShowSMORERotated; set => SMOREView.ShowSMORERotated = value; }

        public System.Drawing.Image PlotImage => SMOREView.PlotImage;

        public void ZoomIn() => SMOREView.ZoomIn();

        public void ZoomOut() => SMOREView.ZoomOut();

        public void ZoomAll() => SMOREView.ZoomAll();

        public bool IsZoomed => SMOREView.IsZoomed;

        public abstract string ViewStateXmlElementName { get; }

        public abstract IEnumerable<object> SelectedObjects { get; }

        public abstract PropertyGridContext SelectionContext { get; }

        public abstract string Description { get; }

        public abstract bool OwnsObject(object item);

        public abstract bool SelectObject(object item, string propertyName);
    }
}
