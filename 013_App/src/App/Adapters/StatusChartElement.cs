/*
 * Builds a status chart from two collected points. When no chart settings were supplied, it asks
 * the container, as an ObjectHost, for a default status chart object. When settings were supplied,
 * it asks the container, as an ObjectView, for a text object that carries them. SetRectangleParams
 * then sets up the drawing element as a line chart over date-time values, starting at the
 * experiment run's start time.
 */
using System;
using AgentModel;
using App.Drawing;
using App.ModelHelper;
using App.Tokens;
using Displays;
using Presentation;

namespace App.Adapters
{

	internal class StatusChartElement : GraphicCollector
	{

		/// <summary>
		/// Null when the single-argument constructor is used, and that null picks the default
		/// branch in CreateObject and SetRectangleParams.
		/// </summary>
		private ChartSettings chartSettings;

		public StatusChartElement(GraphicsContainer container) : base(container)
		{
		}

		public StatusChartElement(GraphicsContainer container, ChartSettings settings) : base(container)
		{
			chartSettings = settings;
		}

		protected override IDrawingElement CreateRectangle(IModelScene scene)
		{
			return scene.CreateStatusChart();
		}

		protected override Shape CreateObject(GraphicsContainer container)
		{
			if (chartSettings == null)
			{
				// Treats the first two collected points as the chart's corners, so at least two
				// must have been collected.
				return ((ObjectHost) (object) container).CreateStatusChartObject(collectedPoints[0], collectedPoints[1]);
			}
			return ((ObjectView) (object) container).CreateTextObject(collectedPoints[0], collectedPoints[1], chartSettings);
		}

		protected override void SetRectangleParams(IDrawingElement element, double width, double height, double depth)
		{
			// The default chart gets the title "Plot" and the axis labels "Time" and "Value". The
			// settings branch below leaves all three empty.
			if (chartSettings == null)
			{
				((IDisplayStatusChart) element).SetParameters(width, height, depth, "Plot", "Chameleon;Office", true, true, 0.3f, 0d, EvlaRex.StatusChartType.Line, EvlaRex.StatusChartArgumentType.DateTime, ((ObjectHost) (object) GetContext()).GetModel().Experiment.GetRunSetup().StartTime, 1, 0, "Time", "Value", EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
				return;
			}
			((IDisplayStatusChart) element).SetParameters(width, height, depth, string.Empty, "Chameleon;Office", true, true, 0.3f, 0d, EvlaRex.StatusChartType.Line, EvlaRex.StatusChartArgumentType.DateTime, ((ObjectHost) (object) GetContext()).GetModel().Experiment.GetRunSetup().StartTime, 1, 0, string.Empty, string.Empty, EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
		}
	}
}
