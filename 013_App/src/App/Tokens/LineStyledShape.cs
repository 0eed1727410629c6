using System.Collections.Generic;
using Presentation;

namespace App.Tokens
{
	/// <summary>
	/// Abstract base class for rectangular objects.
	/// </summary>
	internal abstract class LineStyledShape : App.Drawing.Shape, Displays.IDisplayStyled, AgentPopulations.IHeightful, AgentPopulations.ILockable
	{
		/// <summary> The default color. </summary>
		public const uint DefaultFillColor = 4289331200u;

		/// <summary> The default line color. </summary>
		public const uint DefaultLineColor = 4278190335u;

		/// <summary> The default line style. </summary>
		public const EvlaRex.LineStyle DefaultLineStyle = EvlaRex.LineStyle.Solid;

		/// <summary>
		/// Default offset used with line settings.
		/// </summary>
		public const double DefaultOffset = 0d;

		/// <summary>
		/// Default rotation, applied to new shapes before any edit.
		/// </summary>
		public const double DefaultRotation = 0d;

		/// <summary> The default value of <see cref="TileTexture" />. </summary>
		public const bool DefaultTileTexture = true;

		/// <summary> Value of the <see cref="LineWidth" /> property. </summary>
		private double lineWidth;

		/// <summary> Line style of the rectangle graphic. </summary>
		private EvlaRex.LineStyle lineStyle;

		/// <summary> Height of rectangle entities. </summary>
		private double height;

		/// <summary> Color of the rectangle graphic. </summary>
		private uint fillColor = 4289331200u;

		/// <summary> Line Color of the rectangle graphic. </summary>
		private uint lineColor = 4278190335u;

		/// <summary> Value of the <see cref="TileTexture" /> property. </summary>
		private bool tileTexture = true;

		/// <summary>
		/// Gets the color of the rectangle.
		/// </summary>
		/// <value>The color.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public uint GetCenter()
		{
			return this.fillColor;
		}

		/// <summary>
		/// Sets the color of the rectangle.
		/// </summary>
		/// <param name="value">The color.</param>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetFillColor(uint value)
		{
			this.fillColor = value;
			// Every visible change notifies the context so the displays get redrawn.
			this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// Gets the color of the rectangle outline.
		/// </summary>
		/// <value>The color.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public uint GetWidth()
		{
			return this.lineColor;
		}

		/// <summary>
		/// Sets the color of the rectangle outline.
		/// </summary>
		/// <param name="value">The color.</param>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetLineColor(uint value)
		{
			this.lineColor = value;
			this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// Gets or sets the width of the outline line.
		/// </summary>
		/// <value>The width in pixels.</value>
		public double LineWidth
		{
			get
			{
				return this.lineWidth;
			}
			set
			{
				this.lineWidth = value;
				this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
			}
		}

		/// <summary>
		/// Gets or sets the style of line used for the line.
		/// </summary>
		/// <value>The style of the line.</value>
		public EvlaRex.LineStyle LineStyle
		{
			set
			{
				this.lineStyle = value;
				this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
			}
			get
			{
				return this.lineStyle;
			}
		}

		/// <summary>
		/// Gets the height of the rectangle.
		/// </summary>
		/// <value>The height.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public double GetLength()
		{
			return this.height;
		}

		/// <summary>
		/// Sets the height of the rectangle.
		/// </summary>
		/// <param name="value">The value.</param>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetHeight(double value)
		{
			this.height = value;
			// Height changes the editor bounding box through HandleHeight, so the cached box must
			// be rebuilt.
			this.MarkBoundsDirty();
			this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// Gets or sets a value indicating whether [tile texture].
		/// </summary>
		/// <value>
		/// <c>true</c> if [tile texture]; otherwise, <c>false</c>.
		/// </value>
		public bool TileTexture
		{
			get
			{
				return this.tileTexture;
			}
			set
			{
				this.tileTexture = value;
				this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
			}
		}

		/// <summary>
		/// Gets or sets the height of this shape in 3 dimensional space (Extrudable).
		/// </summary>
		/// <value>The height.</value>
		double AgentPopulations.IHeightful.Height
		{
			get
			{
				return this.GetLength();
			}
			set
			{
				this.SetHeight(value);
			}
		}

		/// <summary>
		/// Gets the 3D handle height to use for the bounding box in the editor.
		/// </summary>
		/// <value>The 3D handle height.</value>
		protected override double HandleHeight
		{
			get
			{
				// The extrusion height also sets how tall the editor's bounding box is.
				return this.GetLength();
			}
		}

		/// <summary>
		/// Gets any additional width to add to the insertion rectangle height
		/// </summary>
		/// <value>The width.</value>
		protected override double ExtraWidth
		{
			get
			{
				// The outline width is added to the editable width and length, so the editor
				// handles enclose the outline.
				return this.LineWidth;
			}
		}

		/// <summary>
		/// Gets any additional height to add to the insertion rectangle height
		/// </summary>
		/// <value>The height.</value>
		protected override double ExtraHeight
		{
			get
			{
				return this.LineWidth;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LineStyledShape"></see> class.
		/// </summary>
		/// <param name="point0">The first defining point for the rectangle.</param>
		/// <param name="point1">The second defining point for the rectangle.</param>
		/// <param name="context">The Model context.</param>
		public LineStyledShape(AldaLix.Vector3 point0, AldaLix.Vector3 point1, Displays.GraphicsContainer context) : base(point0, point1, context)
		{
		}

		/// <summary>
		/// Writes the attributes to XML.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
		/// <param name="modelWriter">The context.</param>
		protected override void WriteAttributesToXml(System.Xml.XmlWriter writer, Displays.ModelWriter modelWriter)
		{
			base.WriteAttributesToXml(writer, modelWriter);
			// Values equal to the defaults are not written. On load, missing attributes leave the
			// field initializers in place, and the shape round-trips.
			if (this.GetCenter() != 4289331200u)
			{
				// The color is stored as ARGB. The cast to int keeps the bit pattern, and reading
				// back casts to uint again.
				Parsing.XmlHelper.A(writer, "Color", System.Drawing.Color.FromArgb((int) this.GetCenter()));
			}
			if (this.GetWidth() != 4278190335u)
			{
				Parsing.XmlHelper.A(writer, "LineColor", System.Drawing.Color.FromArgb((int) this.GetWidth()));
			}
			Parsing.XmlHelper.A(writer, "LineWidth", this.LineWidth, 0d);
			// The style is written only when it is not the first enum value and a line is actually
			// drawn. With zero width, the style is not saved.
			if (this.LineStyle != 0 && this.LineWidth > 0d)
			{
				Parsing.XmlHelper.a(writer, "LineStyle", this.LineStyle.ToString());
			}
			Parsing.XmlHelper.A(writer, "YHeight", this.GetLength(), 0d);
			// Only the non-default value, false, is written, since true is the default.
			if (!this.TileTexture)
			{
				Parsing.XmlHelper.a(writer, "TileTexture", this.TileTexture ? "True" : "False");
			}
		}

		/// <summary>
		/// Reads the attributes from XML.
		/// </summary>
		/// <param name="reader">The XML reader.</param>
		/// <param name="modelReader">The context.</param>
		protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, Displays.ModelReader modelReader)
		{
			base.ReadAttributesFromXml(reader, modelReader);
			// Each attribute is applied only if present, through the setters, so every value read
			// also triggers a change notification.
			Parsing.XmlHelper.A(reader, "Color", new System.Action<System.Drawing.Color>(this.ReadFillColor));
			Parsing.XmlHelper.A(reader, "LineColor", new System.Action<System.Drawing.Color>(this.ReadLineColor));
			Parsing.XmlHelper.A(reader, "LineWidth", new System.Action<double>(this.ReadLineWidth));
			Parsing.XmlHelper.A<EvlaRex.LineStyle>(reader, "LineStyle", new System.Action<EvlaRex.LineStyle>(this.ReadLineStyle));
			Parsing.XmlHelper.A(reader, "YHeight", new System.Action<double>(this.ReadHeight));
			Parsing.XmlHelper.A(reader, "TileTexture", new System.Action<bool>(this.ReadTileTexture));
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadFillColor(System.Drawing.Color value)
		{
			this.SetFillColor((uint) value.ToArgb());
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadLineColor(System.Drawing.Color value)
		{
			this.SetLineColor((uint) value.ToArgb());
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadLineWidth(double value)
		{
			this.LineWidth = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadLineStyle(EvlaRex.LineStyle value)
		{
			this.LineStyle = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadHeight(double value)
		{
			this.SetHeight(value);
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadTileTexture(bool value)
		{
			this.TileTexture = value;
		}

		/// <summary>
		/// Abstract base class for rectangle type instances.
		/// </summary>
		protected abstract class ShapeDisplay : AgentPopulations.IDisplayInstance
		{
			/// <summary> The rectangle. </summary>
			private LineStyledShape shape;

			/// <summary> The rectangle graphic. </summary>
			private App.Expressions.ILineConfig graphic;

			/// <summary> The offset. </summary>
			private AldaLix.Vector3 offset;

			/// <summary>
			/// Create the graphic for the rectangle.
			/// </summary>
			/// <param name="scene">The context to use to create drawing primitives.</param>
			/// <returns>
			/// The created rectangle graphic.
			/// </returns>
			protected abstract App.Expressions.ILineConfig CreateGraphic(App.ModelHelper.IModelScene scene);

			/// <summary>
			/// Initializes a new instance of the
			/// <see cref="ShapeDisplay"></see> class.
			/// </summary>
			/// <param name="shape">The rectangle.</param>
			/// <param name="scene">The graphic engine for creating drawing primitives.</param>
			/// <param name="changeContext">The level of detail.</param>
			/// <param name="offset">The offset.</param>
			public ShapeDisplay(LineStyledShape shape, App.ModelHelper.IModelScene scene, AgentPopulations.ChangeKind changeContext, AldaLix.Vector3 offset)
			{
				// The shape and offset must be set before CreateGraphic and UpdateGraphics, since
				// the update reads both.
				this.shape = shape;
				this.Offset = offset;
				this.graphic = this.CreateGraphic(scene);
				// Links the graphic back to its model shape.
				this.graphic.Object = this.shape;
				// The initial update configures the new graphic immediately, so it never shows
				// uninitialized parameters.
				UpdateGraphics(AgentPopulations.DisplayGroupKind.Static, scene, changeContext, AldaLix.Vector3.UNIT_SCALE, null, null, null);
			}

			/// <summary>
			/// Updates the graphics representing this instance.
			/// </summary>
			/// <param name="reason">Why the graphics are being updated.</param>
			/// <param name="scene">The drawing engine.</param>
			/// <param name="changeContext">The level of detail.</param>
			/// <param name="scale">Scaling factor for the instance.</param>
			/// <param name="transform">The animation returning.</param>
			/// <param name="runSpace">The placed animation.</param>
			/// <param name="placement">Scaling to apply for animations and scale factors.</param>
			public void UpdateGraphics(AgentPopulations.DisplayGroupKind reason, App.ModelHelper.IModelScene scene, AgentPopulations.ChangeKind changeContext, AldaLix.Vector3 scale, Displays.IDisplayTransform transform, App.Facility.ObjectRunSpace runSpace, AgentPopulations.PlacementContext placement)
			{
				// Shape.GetCenter, GetWidth and GetLength are the geometry. The same-named
				// LineStyledShape members return fill color, line color and height, so the casts
				// choose which one is used.
				this.graphic.MoveTo(((App.Drawing.Shape)this.shape).GetCenter() + this.Offset);
				// The argument order is: width, length, fill color, rotation, line width, style,
				// line color, height, tiling.
				this.graphic.SetParameters(((App.Drawing.Shape)this.shape).GetWidth(), ((App.Drawing.Shape)this.shape).GetLength(), this.shape.GetCenter(), this.shape.Rotation, this.shape.LineWidth, this.shape.LineStyle, this.shape.GetWidth(), this.shape.GetLength(), this.shape.TileTexture);
				// Materials are applied after the parameters, onto the configured graphic.
				this.shape.ApplyDecorations(this.graphic, scene);
			}

			/// <summary>
			/// Destroys the graphics used to represent this instance.
			/// </summary>
			/// <param name="transform">The method provider.</param>
			public void DestroyGraphics(Displays.IDisplayTransform transform)
			{
				if (this.graphic != null)
				{
					// Graphics owned by a transform are removed through it. Otherwise the graphic
					// destroys itself.
					if (transform != null)
					{
						transform.DestroyChild(this.graphic);
					}
					else
					{
						this.graphic.Destroy();
					}
					// Setting the field to null makes a second DestroyGraphics call a no-op.
					this.graphic = null;
				}
			}

			/// <summary>
			/// Gets the views to render as top-level views.
			/// </summary>
			/// <value>The current graphic.</value>
			public System.Collections.Generic.IEnumerable<App.ModelHelper.IDrawingElement> TopLevelDisplays
			{
				get
				{
					// After DestroyGraphics this yields a single null element.
					yield return this.graphic;
				}
			}

			/// <summary>
			/// Gets or sets the offset for this instance.
			/// </summary>
			/// <value>The offset.</value>
			public AldaLix.Vector3 Offset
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

			/// <summary>
			/// Gets the child graphic instances.
			/// </summary>
			/// <value>The children.</value>
			public System.Collections.Generic.IEnumerable<AgentPopulations.IDisplayInstance> ChildDisplays
			{
				get
				{
					return null;
				}
			}

			/// <summary>
			/// Gets the source.
			/// </summary>
			/// <value>The source.</value>
			public Displays.IDisplayContainer Source
			{
				get
				{
					return this.shape;
				}
			}

			/// <summary>
			/// Gets the materials that are applied to this display instance and its children.
			/// </summary>
			/// <value>The materials.</value>
			public System.Collections.Generic.IEnumerable<AldaLix.IMaterial> AppliedMaterials
			{
				get
				{
					return null;
				}
			}
		}
	}
}
