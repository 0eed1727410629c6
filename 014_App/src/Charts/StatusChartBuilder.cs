/*
 * Builds a status chart. CreateObject makes the chart object, with or without a decorator.
 * CreateRectangle fills a renderer with data points. SetRectangleParams adds a bar series to that
 * renderer.
 */
using System;
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using EvlaRex;
using DataPoint=EvlaRex.StatusObjects.DataSource.DataPoint;
namespace Charts {
    class StatusChartBuilder : Collections.ChartBuilderBase {

		private Curves.DecoratorNode  decorator;
		private string name = null;


		public StatusChartBuilder(GraphicsGroup group) : base(group) {

		}
		/// <summary>
		/// The one-argument constructor leaves both fields null, which sends CreateObject down its
		/// undecorated branch.
		/// </summary>
		public StatusChartBuilder(GraphicsGroup group, Curves.DecoratorNode node, string seriesName) : base(group) {
			decorator = node;
			name = seriesName;
		}


		/// <summary>
		/// Returns the renderer itself as the accessor, so SetRectangleParams can cast it back to
		/// IStatusChartRenderer.
		/// </summary>
		protected override AddInRegistry.IAddInAccessor CreateRectangle(Display.IDisplayContext context) {
			Bindings.IStatusChartRenderer renderer = context.GetEffectStyle();
			IEnumerable<DataPoint> points;
			points = Curves.DataPointSource.Cg();

			foreach (DataPoint point in points) {
				renderer.AddDataPoint(point );
			}
			return renderer;
		}


		protected override ReplenishmentPolicies.ChartObject CreateObject( GraphicsGroup group ) {
			
			// The casts through object throw InvalidCastException if the group is not the expected
			// chart type.
			if (decorator == null) {
				return ((ReplenishmentPolicies.ChartElement)(object) group ).c(chT[0],chT[1]);
			} 
			return (( Curves.DataBoundChart )(object) group).a(chT[0],chT[1],this.decorator,name);
		} 

		/// <summary>
		/// Adds a bar series with no summarization or aggregation at the given position.
		/// </summary>
		protected override void SetRectangleParams( AddInRegistry.IAddInAccessor accessor , double x100, double y100, double cx) {

			 ((Bindings.IStatusChartRenderer)(object) accessor).AddStatusSeries(x100, y100, cx, "Values", "Mixed", true, false, 0.20000000298023224, 0d, EvlaRex.StatusChartType.Bar, EvlaRex.StatusChartArgumentType.Automatic, default(DateTime?), default(int?), default(int?), "Argument", "Value", EvlaRex.Summarization.None, EvlaRex.Aggregation.None);

		} 
	}
}
