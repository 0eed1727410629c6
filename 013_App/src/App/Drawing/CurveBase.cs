using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AgentPopulations;
using AldaLix;
using App.ModelHelper;
using Displays;

namespace App.Drawing
{
	/// <summary>
	/// An open drawing through its points (a line, a curve), drawn with its line colour, width and
	/// style; a path decorator, when it has one, gives the line its cross-sections and repeated
	/// parts. The decorator is saved as a reference, as decorators are.
	/// </summary>
	internal abstract class CurveBase : GraphicDefinitionBase
	{
		private PathDecorator decorator;

		protected CurveBase(List<Vector3> points, ChangeKind context) : base(points, context)
		{
		}

		/// <summary>True when the path between the points is smoothed rather than straight.</summary>
		protected virtual bool IsCurved
		{
			get
			{
				return false;
			}
		}

		/// <summary>The decorator drawn along the line; null draws the plain line.</summary>
		public PathDecorator Decorator
		{
			get
			{
				return this.decorator;
			}
			set
			{
				this.decorator = value;
				this.NotifyChanged();
			}
		}

		protected override void WriteBodyToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			base.WriteBodyToXml(writer, modelWriter);
			if (this.decorator != null)
			{
				this.decorator.WriteReference(writer, modelWriter);
			}
		}

		protected override bool ReadBodyFromXml(XmlReader reader, ModelReader modelReader)
		{
			return base.ReadBodyFromXml(reader, modelReader) || PathDecorator.ReadReference(reader, modelReader, read => this.decorator = read);
		}

		/// <summary>
		/// A display of the line: one line graphic the scene makes, given the points (moved by the
		/// display's offset) and the line's look, with the decorator's cross-sections, on each
		/// update; the parameters are passed as the flow lines pass theirs.
		/// </summary>
		protected abstract class CurveDisplayBase : GraphicDisplayInstanceBase<ILinkConnector>
		{
			protected CurveDisplayBase(CurveBase model, IModelScene scene, ChangeKind changeContext, DisplayRole role, Vector3 offset) : base(model, scene, changeContext, offset)
			{
			}

			public override void UpdateGraphics(DisplayGroupKind reason, IModelScene scene, ChangeKind changeContext, Vector3 scale, IDisplayTransform transform, App.Facility.ObjectRunSpace runSpace, PlacementContext placement)
			{
				CurveBase model = (CurveBase)this.Model;
				IList<App.Model2.Extrusion> extrusions = model.Decorator != null ? model.Decorator.GetExtrusions() : null;
				this.Graphic.SetParameters(model.LineWidth, model.LineStyle, model.GetLineColor(), extrusions, 1.0, ElementKind.Member0, 0d, 0d, true);
				this.Graphic.SetVertices(this.GetVertices());
			}
		}
	}
}
