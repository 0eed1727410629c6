using System;
using Dorvetec.SMX.StatusObjects;
using App.Gauges;

namespace Dorvetec
{
    /// <summary>
    /// Chart object for 3D status views. Settings and data points are passed to a lazily created
    /// chart source, and a layout refresh is requested when settings change.
    /// </summary>
    class StatusChart3D : StatusChart, IDisposable
    {
        #region PlaceHolder Procedures

        /// <summary>
        /// Shared by every instance and never reset, so generated names keep counting up across all
        /// charts.
        /// </summary>
        private static int m_order;

        private static int GetOrder()
        {
            // Pre-increment means the first generated name is StatusChart3D1.
            return ++m_order;
        }

        /// <summary>
        /// Each read consumes a number, so two reads give different names, such as StatusChart3D1
        /// and then StatusChart3D2.
        /// </summary>
        protected override string NextObjectName => "StatusChart3D" + GetOrder();

        #endregion PlaceHolder Procedures

        #region Constructors

        public StatusChart3D(StatusObjectManager owner)
            : base(owner)
        {
        }

        #endregion Constructors

        #region Chart Implementation

        // The chart object itself
        private IChartSource m_chartSource;

        // Accessor for the chart object
        private IChartSource ChartSource
        {
            get
            {
                // Created on first use and then cached. If the owner has no factory, the result is
                // null and creation is tried again on the next access.
                return m_chartSource ??= MyOwner.CreateChartSourceFunc?.Invoke(OnPropertyChanged);
            }
        }

        protected override OgreBindingInterfaces.Generating.IImageGenerator CreateImageGenerator(double width, double height)
        {
            return ChartSource.CreateImageGenerator(width, height);
        }

        #endregion

        #region Interface Implementation

        public void SetParameters(double borderSizeX, double borderSizeY, double fontSize, string title, string subtitle,
            bool borders, bool visible, double zoomLevel, double horizontalScrollPosition,
            EvlaRex.StatusChartType chartType, EvlaRex.StatusChartArgumentType argumentType,
            DateTime? firstMonth, int? fiscalYearStart, int? xAxisInterval, string xAxisTitle, string yAxisTitle, EvlaRex.Summarization summarization = EvlaRex.Summarization.None, EvlaRex.Aggregation aggregation = EvlaRex.Aggregation.None)
        {
            // Evaluated before SetupChart so that border, font size and scroll changes trigger a
            // relayout even when SetupChart reports no change.
            bool isDirty = IsDirty(borderSizeX, borderSizeY, fontSize, horizontalScrollPosition);

            if (ChartSource.SetupChart(title, subtitle,
                borders, visible, zoomLevel,
                chartType, argumentType,
                firstMonth, fiscalYearStart, xAxisInterval,
                xAxisTitle, yAxisTitle, summarization, aggregation))
            {
                // The version changes only when SetupChart reports that the chart settings
                // changed.
                IncrementVersion();
                isDirty = true;
            }

            // We don't care about the width and height property because it gets set by the Generate method

            Notify(false);

            // Notify always runs, but the relayout is requested only when something changed.
            if (isDirty)
            {
                MyOwner.TriggerRelayout();
            }
        }

        /// <summary>
        /// Adds a DataPoint to the Data collection of the chart
        /// </summary>
        /// <param name="dataPoint">The DataPoint to be added</param>
        /// <returns>The index where the data point is inserted</returns>
        public int AddData(EvlaRex.StatusObjects.DataSource.DataPoint dataPoint)
        {
            return ChartSource.AddData(dataPoint);
        }

        /// <summary>
        /// Inserts a DataPoint to the Data collection of the chart at given index
        /// </summary>
        /// <param name="index">The index to insert the DataPoint</param>
        /// <param name="dataPoint">The DataPoint to be inserted</param>
        public void InsertData(int index, EvlaRex.StatusObjects.DataSource.DataPoint dataPoint)
        {
            ChartSource.InsertData(index, dataPoint);
        }

        /// <summary>
        /// Updates a DataPoint in the Data collection of the chart at given index
        /// </summary>
        /// <param name="index">The index of the DataPoint to be updated</param>
        /// <param name="dataPoint">The DataPoint to replace the old one</param>
        public void UpdateData(int index, EvlaRex.StatusObjects.DataSource.DataPoint dataPoint)
        {
            ChartSource.UpdateData(index, dataPoint);
        }

        /// <summary>
        /// Removes a DataPoint from the Data collection of the chart at given index
        /// </summary>
        /// <param name="index">The index of the DataPoint to be removed</param>
        public void RemoveData(int index)
        {
            ChartSource.RemoveData(index);
        }

        public int RemoveDataWithArgumentOlderThan(int seriesIndex, int argumentIndex, DateTime cutoffTime)
        {
            return ChartSource.RemoveDataWithArgumentOlderThan(seriesIndex, argumentIndex, cutoffTime);
        }

        /// <summary>
        /// Clears the Data collection in the chart
        /// </summary>
        public void ClearData()
        {
            ChartSource.ClearData();
        }
        #endregion

        public void Dispose()
        {
            // The source is disposed only if it was created. Clearing the field makes a second
            // Dispose do nothing and lets a later access create a new source.
            if (m_chartSource != null)
            {
                m_chartSource.Dispose();
                m_chartSource = null;
            }
        }
    }
}
