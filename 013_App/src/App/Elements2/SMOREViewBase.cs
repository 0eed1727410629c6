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
    internal abstract class SMOREViewBase : ISelectionProvider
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

        public abstract string ViewStateXmlElementName { get; }

        public abstract IEnumerable<object> SelectedObjects { get; }

        public abstract PropertyGridContext SelectionContext { get; }

        public abstract string Description { get; }

        public abstract bool OwnsObject(object item);

        public abstract bool SelectObject(object item, string propertyName);
    }
}
