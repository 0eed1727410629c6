/*
 * Wraps a status chart as a moveable, textured scene element. The chart source is created lazily
 * from the engine host on first use and receives a callback that requests a redraw whenever the
 * chart changes. SetParameters pushes the dimensions and the chart setup, and marks the texture
 * dirty when the setup reports a change. It then rebuilds and raises a frame only if something
 * changed. Data edits are forwarded unchanged to the chart, and Dispose releases it so a later
 * call would create a new one.
 */
using System;

namespace AgentModel
{
    using App.ChartHosting;
    using App.ModelHelper;
    using AutoCompleteUi;
    using Displays;

    class StatusChartObject : App.Elements2.DynamicTextureMoveable, IDisplayStatusChart, IDrawingElement, IDisposable
    {
        /// <summary>
        /// New instance of our image generator.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        protected override IChartImageGenerator CreateImageGenerator(double width, double height)
        {
            // Going through GetChart means the chart source is created here if it does not exist
            // yet, so the first texture build also creates the chart.
            return this.GetChart().CreateImageGenerator(width, height);
        }

        private static int nameCounter;
        /// <summary>
        /// Unique name.
        /// </summary>
        /// Incrementor.
        /// <returns></returns>
        private static int NextId()
        {
            return nameCounter = nameCounter + 1;
        }
        protected override string NextObjectName
        {
            // Each read of this property takes a new number from the shared static counter, so the
            // first name produced is StatusChart3D1 and no two reads return the same name.
            get { return "StatusChart3D" + NextId().ToString(); }
        }
        //use a delegate because we want to trigger a rerender
        /// <summary>
        /// our image generator
        /// </summary>
        private IStatusChart chart;
        #region external interface
        public StatusChartObject(SceneDisplay scene) : base(scene)
        {
        }

        /// <summary>
        /// component parameters
        /// </summary>
        public void SetParameters(double width, double height, double depth, string title, string subtitle, bool firstOption, bool secondOption, double chartValue, double offset, EvlaRex.StatusChartType chartType, EvlaRex.StatusChartArgumentType argumentType, DateTime? startTime, int? firstCount, int? secondCount, string firstLabel, string secondLabel, EvlaRex.Summarization summarization = EvlaRex.Summarization.None, EvlaRex.Aggregation aggregation = EvlaRex.Aggregation.None)
        {
            // SetDimensions reports whether size or offset changed; a setup change is ORed in
            // below, and only the combined flag decides whether a frame is raised.
            var changed = this.SetDimensions(width, height, depth, offset);
            //private chart setup
            if (this.GetChart().SetupChart(title, subtitle, firstOption, secondOption, chartValue, chartType, argumentType, startTime, firstCount, secondCount, firstLabel, secondLabel, summarization, aggregation) == true)
            {
                this.MarkTextureDirty();
                changed = true;
            }

            // Rebuild runs on every call, even when neither the dimensions nor the setup changed.
            this.Rebuild(false);
            //and update
            if (changed == true)
            {
                this.GetContext().RaiseFrame();
            }
        }
        public int AddData(EvlaRex.StatusObjects.DataSource.DataPoint point)
        {
            return this.GetChart().AddData(point);
        }
        public void InsertData(int index, EvlaRex.StatusObjects.DataSource.DataPoint point)
        {
            this.GetChart().InsertData(index, point);
        }
        public void UpdateData(int index, EvlaRex.StatusObjects.DataSource.DataPoint point)
        {
            this.GetChart().UpdateData(index, point);
        }
        public void RemoveData(int index)
        {
            this.GetChart().RemoveData(index);
        }
        public int RemoveDataWithArgumentOlderThan(int first, int second, DateTime threshold)
        {
            return this.GetChart().RemoveDataWithArgumentOlderThan(first, second, threshold);
        }
        public void ClearData()
        {
            this.GetChart().ClearData();
        }
        /// <summary>
        /// Disposes the chart source.
        /// </summary>
        public void Dispose()
        {
            if (this.chart != null)
            {
                this.chart.Dispose();
                // Clearing the field after disposal means a later GetChart call builds a new chart
                // source instead of reusing the disposed one.
                this.chart = null;
            }
        }
        #endregion
        #region SimEngine hooks
        private IStatusChart GetChart()
        {
            if (this.chart == null)
            {
                // The host's factory receives OnChartChanged as its change callback; if the host
                // or the factory is absent the field stays null and creation is tried again on the
                // next call.
                this.chart = this.GetContext().GetEngine().GetHost()?.CreateChartSourceFunc?.Invoke(this.OnChartChanged);
            }
            return this.chart;
        }
        #endregion
        private void OnChartChanged()
        {
            this.RequestRedraw();
        }
    }
}
