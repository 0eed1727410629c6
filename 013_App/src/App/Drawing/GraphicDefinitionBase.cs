using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AgentPopulations;
using AldaLix;
using App.Expressions;
using App.ModelHelper;
using Displays;
using EvlaRex;
using Parsing;

namespace App.Drawing
{
	/// <summary>
	/// A drawing made of an ordered list of points (a polygon, a closed curve; the curves build on
	/// it): its fill and line colours, line width and style and the height it stands up to. It is
	/// saved as the rectangle-type shapes save theirs (the same attributes, defaults left out) with
	/// its points as Points/Point elements, as links save theirs.
	/// </summary>
	internal abstract class GraphicDefinitionBase : IDisplayContainer, IXmlPersistable
	{
		public const uint DefaultFillColor = App.Tokens.LineStyledShape.DefaultFillColor;

		public const uint DefaultLineColor = App.Tokens.LineStyledShape.DefaultLineColor;

		public const LineStyle DefaultLineStyle = App.Tokens.LineStyledShape.DefaultLineStyle;

		public const double DefaultLineWidth = 0d;

		public const double DefaultHeight = 0d;

		// The defaults under the short names the point-collecting tools read them by, in the order
		// the graphic takes them: fill colour, line width, line style, line colour, height.
		public const uint fMO = DefaultFillColor;

		public const double fMp = DefaultLineWidth;

		public const LineStyle fMP = DefaultLineStyle;

		public const uint fMo = DefaultLineColor;

		public const double fMQ = DefaultHeight;

		protected ChangeKind context;

		private List<Vector3> points;

		private uint fillColor = DefaultFillColor;

		private uint lineColor = DefaultLineColor;

		private double lineWidth = DefaultLineWidth;

		private LineStyle lineStyle = DefaultLineStyle;

		private double height = DefaultHeight;

		private AxisAlignedBox bounds;

		private bool boundsValid;

		protected GraphicDefinitionBase(List<Vector3> points, ChangeKind context)
		{
			this.points = new List<Vector3>(points ?? new List<Vector3>());
			this.context = context;
		}

		/// <summary>The name of the XML element the drawing is saved as.</summary>
		protected abstract string XmlElementName { get; }

		public abstract IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind changeContext, DisplayRole role, Vector3 offset);

		/// <summary>The points, in drawing order.</summary>
		public IList<Vector3> GetPoints()
		{
			return this.points.AsReadOnly();
		}

		public uint GetFillColor()
		{
			return this.fillColor;
		}

		public void SetFillColor(uint value)
		{
			this.fillColor = value;
			this.NotifyChanged();
		}

		public uint GetLineColor()
		{
			return this.lineColor;
		}

		public void SetLineColor(uint value)
		{
			this.lineColor = value;
			this.NotifyChanged();
		}

		/// <summary>The width of the outline; 0 draws none.</summary>
		public double LineWidth
		{
			get
			{
				return this.lineWidth;
			}
			set
			{
				this.lineWidth = value;
				this.NotifyChanged();
			}
		}

		public LineStyle LineStyle
		{
			get
			{
				return this.lineStyle;
			}
			set
			{
				this.lineStyle = value;
				this.NotifyChanged();
			}
		}

		/// <summary>The height the drawing stands up to from its points.</summary>
		public double Height
		{
			get
			{
				return this.height;
			}
			set
			{
				this.height = value;
				this.boundsValid = false;
				this.NotifyChanged();
			}
		}

		/// <summary>Every visible change tells the container, so the displays are drawn again.</summary>
		protected void NotifyChanged()
		{
			if (this.context != null)
			{
				this.context.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
			}
		}

		#region IDisplayContainer

		public virtual void Delete(ChangeKind changeContext)
		{
			if (changeContext != null)
			{
				changeContext.B(this, ChangeKind.RemoveKind.EFX);
			}
		}

		/// <summary>
		/// There are no handles: the drawing is moved as a whole.
		/// </summary>
		public List<ILinkNode> Handles
		{
			get
			{
				return null;
			}
		}

		/// <summary>The box round the points and the points raised by the height.</summary>
		public AxisAlignedBox BoundingBox
		{
			get
			{
				if (!this.boundsValid)
				{
					this.bounds = new AxisAlignedBox();
					foreach (Vector3 point in this.points)
					{
						this.bounds.Merge(point);
						this.bounds.Merge(point + new Vector3(0.0, this.height, 0.0));
					}
					this.boundsValid = true;
				}
				return this.bounds;
			}
		}

		/// <summary>Moves every point by the same amount.</summary>
		public void Offset(Vector3 delta, SymbolAlignment alignment)
		{
			for (int i = 0; i < this.points.Count; i++)
			{
				this.points[i] = this.points[i] + delta;
			}
			this.boundsValid = false;
			this.NotifyChanged();
		}

		/// <summary>The average of the points; the origin when there are none.</summary>
		public Vector3 Position
		{
			get
			{
				Vector3 sum = Vector3.ZERO;
				foreach (Vector3 point in this.points)
				{
					sum = sum + point;
				}
				return this.points.Count > 0 ? sum / this.points.Count : sum;
			}
		}

		#endregion IDisplayContainer

		#region Reading/Writing

		public void WriteToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			writer.WriteStartElement(this.XmlElementName);
			this.WriteAttributesToXml(writer, modelWriter);
			this.WriteBodyToXml(writer, modelWriter);
			writer.WriteEndElement();
		}

		protected virtual void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			if (this.fillColor != DefaultFillColor)
			{
				XmlHelper.A(writer, "Color", System.Drawing.Color.FromArgb((int)this.fillColor));
			}
			if (this.lineColor != DefaultLineColor)
			{
				XmlHelper.A(writer, "LineColor", System.Drawing.Color.FromArgb((int)this.lineColor));
			}
			XmlHelper.A(writer, "LineWidth", this.lineWidth, 0d);
			if (this.lineStyle != 0 && this.lineWidth > 0d)
			{
				XmlHelper.a(writer, "LineStyle", this.lineStyle.ToString());
			}
			XmlHelper.A(writer, "YHeight", this.height, 0d);
		}

		protected virtual void WriteBodyToXml(XmlWriter writer, ModelWriter modelWriter)
		{
			writer.WriteStartElement("Points");
			foreach (Vector3 point in this.points)
			{
				writer.WriteStartElement("Point");
				XmlHelper.a(writer, "Location", GeometryConverter.FormatVector(point));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public void ReadFromXml(XmlReader reader, ModelReader modelReader)
		{
			XmlHelper.A(reader, this.XmlElementName, delegate (XmlReader elementReader)
			{
				this.ReadAttributesFromXml(elementReader, modelReader);
			}, (XmlReader elementReader) => this.ReadBodyFromXml(elementReader, modelReader));
			this.boundsValid = false;
		}

		/// <summary>
		/// Each attribute present is set without telling the container; what is missing keeps its
		/// default.
		/// </summary>
		protected virtual void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
		{
			XmlHelper.A(reader, "Color", new System.Action<System.Drawing.Color>(value => this.fillColor = (uint)value.ToArgb()));
			XmlHelper.A(reader, "LineColor", new System.Action<System.Drawing.Color>(value => this.lineColor = (uint)value.ToArgb()));
			XmlHelper.A(reader, "LineWidth", new System.Action<double>(value => this.lineWidth = value));
			XmlHelper.A<LineStyle>(reader, "LineStyle", new System.Action<LineStyle>(value => this.lineStyle = value));
			XmlHelper.A(reader, "YHeight", new System.Action<double>(value => this.height = value));
		}

		/// <summary>
		/// The points read replace the placeholder points the drawing was made with; an empty
		/// Points element leaves them.
		/// </summary>
		protected virtual bool ReadBodyFromXml(XmlReader reader, ModelReader modelReader)
		{
			List<Vector3> read = new List<Vector3>();
			bool result = XmlHelper.A(reader, "Points", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler((XmlReader pointsReader) => XmlHelper.A(reader, "Point", new XmlHelper.ElementReadAction((XmlReader pointReader) =>
			{
				string location = pointReader.GetAttribute("Location");
				read.Add(string.IsNullOrEmpty(location) ? Vector3.ZERO : GeometryConverter.ParseVector(location));
			}), (XmlHelper.ElementHandler)null)));
			if (read.Count > 0)
			{
				this.points = read;
			}
			return result;
		}

		#endregion Reading/Writing

		/// <summary>
		/// A display of the drawing: one graphic the scene makes, moved by the display's offset;
		/// the subclass makes the graphic and passes the drawing's look to it on each update.
		/// </summary>
		protected abstract class GraphicDisplayInstanceBase<TGraphic> : IDisplayInstance where TGraphic : class, IDrawingElement
		{
			private readonly GraphicDefinitionBase model;

			private TGraphic graphic;

			private Vector3 offset;

			protected GraphicDisplayInstanceBase(GraphicDefinitionBase model, IModelScene scene, ChangeKind changeContext, Vector3 offset)
			{
				this.model = model;
				this.Offset = offset;
				this.graphic = this.CreateGraphic(scene);
				this.graphic.Object = model;
				this.UpdateGraphics(DisplayGroupKind.Static, scene, changeContext, Vector3.UNIT_SCALE, null, null, null);
			}

			protected abstract TGraphic CreateGraphic(IModelScene scene);

			protected TGraphic Graphic
			{
				get
				{
					return this.graphic;
				}
			}

			protected GraphicDefinitionBase Model
			{
				get
				{
					return this.model;
				}
			}

			/// <summary>The drawing's points, moved by the display's offset.</summary>
			protected List<Vector3> GetVertices()
			{
				return this.model.GetPoints().Select(point => point + this.Offset).ToList();
			}

			public abstract void UpdateGraphics(DisplayGroupKind reason, IModelScene scene, ChangeKind changeContext, Vector3 scale, IDisplayTransform transform, App.Facility.ObjectRunSpace runSpace, PlacementContext placement);

			public void DestroyGraphics(IDisplayTransform transform)
			{
				if (this.graphic != null)
				{
					if (transform != null)
					{
						transform.DestroyChild(this.graphic);
					}
					else
					{
						this.graphic.Destroy();
					}
					this.graphic = null;
				}
			}

			public IEnumerable<IDrawingElement> TopLevelDisplays
			{
				get
				{
					yield return this.graphic;
				}
			}

			public Vector3 Offset
			{
				get
				{
					return this.offset;
				}
				set
				{
					this.offset = value;
				}
			}

			public IEnumerable<IDisplayInstance> ChildDisplays
			{
				get
				{
					return null;
				}
			}

			public IDisplayContainer Source
			{
				get
				{
					return this.model;
				}
			}

			public IEnumerable<IMaterial> AppliedMaterials
			{
				get
				{
					return null;
				}
			}
		}

		/// <summary>
		/// A display of the drawing as an outline graphic, given the points, the colours, line and
		/// height on each update.
		/// </summary>
		protected abstract class GraphicDisplayInstanceBase : GraphicDisplayInstanceBase<ILineStyled>
		{
			protected GraphicDisplayInstanceBase(GraphicDefinitionBase model, IModelScene scene, ChangeKind changeContext, Vector3 offset) : base(model, scene, changeContext, offset)
			{
			}

			public override void UpdateGraphics(DisplayGroupKind reason, IModelScene scene, ChangeKind changeContext, Vector3 scale, IDisplayTransform transform, App.Facility.ObjectRunSpace runSpace, PlacementContext placement)
			{
				this.Graphic.SetParameters(this.GetVertices(), this.Model.GetFillColor(), this.Model.LineWidth, this.Model.LineStyle, this.Model.GetLineColor(), this.Model.Height);
			}
		}
	}
}
