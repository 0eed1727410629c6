using ItemReader = Displays.ModelReader;
using ItemWriter = Displays.ModelWriter;
using System.Linq;

namespace Charts
{

	/// <summary>
	/// Represents a group of graphics objects.
	/// </summary>
	internal  class GraphicsGroup : global::AgentPopulations.ChangeKind
	{
		private FlowMaterial flowMaterial;
		protected const string GraphicsElement = "Graphics";
		private const string DefaultFlowMaterialElement = "DefaultFlowMaterial";
		private readonly System.Collections.Generic.List<System.Tuple<IDisplayObject, System.Int32>> pendingInsertions = new System.Collections.Generic.List<System.Tuple<IDisplayObject, System.Int32>>();

		public GraphicsGroup(Display.IGridUpdateHandler gridUpdateHandler, global::AgentStatistics.ModelContext cacheStore) : base(gridUpdateHandler, cacheStore)
		{
		}

		/// <summary>
		/// This function creates a display rectangle object.
		/// </summary>
		/// <param name="lowerLeft">The lower left corner for the rectangle.</param>
		/// <param name="upperRight">The upper right corner for the rectangle.</param>
		/// <returns>Newly created display rectangle object.</returns>
		public Curves.RectangleShape CreateRectangle(AldaLix.Vector3 lowerLeft, AldaLix.Vector3 upperRight)
		{
			return this.A(new Curves.RectangleShape(lowerLeft, upperRight, this));
		}

		/// <summary>
		/// This function creates a display polyline object.
		/// </summary>
		/// <param name="vertices">Collection of vertices for the polyline.</param>
		/// <returns>Newly created display polyline object.</returns>
		public Curves.LineShape CreateLine(System.Collections.Generic.List<AldaLix.Vector3> vertices)
		{
			return this.A(new Curves.LineShape(vertices, this));
		}

		/// <summary>
		/// This function creates a display polygon object.
		/// </summary>
		/// <param name="vertices">Collection of vertices for the polygon.</param>
		/// <returns>Newly created display polygon object.</returns>
		public Curves.PolygonShape CreatePolygon(System.Collections.Generic.List<AldaLix.Vector3> vertices)
		{
			return this.A(new Curves.PolygonShape(vertices, this));
		}

		/// <summary>
		/// This function creates a display polycurve object.
		/// </summary>
		/// <param name="vertices">Collection of vertices for the polycurve.</param>
		/// <returns>Newly created display polycurve object.</returns>
		public Curves.Curve CreateCurve(System.Collections.Generic.List<AldaLix.Vector3> vertices)
		{
			return this.A(new Curves.Curve(vertices, this));
		}

		/// <summary>
		/// This function creates a display closed polycurve object.
		/// </summary>
		/// <param name="vertices">Collection of vertices for the closed polycurve.</param>
		/// <returns>Newly created display closed polycurve object.</returns>
		public Curves.ClosedCurve CreateClosedCurve(System.Collections.Generic.List<AldaLix.Vector3> vertices)
		{
			return this.A(new Curves.ClosedCurve(vertices, this));
		}

		/// <summary>
		/// This function creates a display ellipse object.
		/// </summary>
		/// <param name="lowerLeft">The lower left corner for the bounding rectangle for the ellipse.</param>
		/// <param name="upperRight">The upper right corner for the bounding rectangle for the ellipse.</param>
		/// <returns>Newly created display ellipse object.</returns>
		public Curves.EllipseShape CreateEllipse(AldaLix.Vector3 lowerLeft, AldaLix.Vector3 upperRight)
		{
			return this.A(new Curves.EllipseShape(lowerLeft, upperRight, this));
		}

		/// <summary>
		/// This function creates a symbol instance.
		/// </summary>
		/// <param name="position">Position for the symbol instance.</param>
		/// <param name="symbol">The symbol for the instance.</param>
		/// <returns>Newly created symbol instance.</returns>
		public ReplenishmentPolicies.GroupItem CreateSymbolInstance(AldaLix.Vector3 position, Symbol symbol)
		{
			return this.A(new ReplenishmentPolicies.GroupItem(position, symbol, this, this.C()));
		}

		/// <summary>
		/// This function creates a floating label.
		/// </summary>
		/// <returns>Newly created floating label.</returns>
		public ReplenishmentPolicies.FloatingLabel CreateFloatingLabel(AldaLix.Vector3 position)
		{
			return this.A(new ReplenishmentPolicies.FloatingLabel(position, this));
		}

		/// <summary>
		/// This function creates a floor label.
		/// </summary>
		/// <param name="position">Position for the floor label.</param>
		/// <param name="fontDirection">Font direction for the label.</param>
		/// <returns>Newly created floor label.</returns>
		public x.FloorLabel CreateFloorLabel(AldaLix.Vector3 position, AldaLix.Vector3 fontDirection)
		{
			return this.A(new x.FloorLabel(position, fontDirection, this));
		}


		/// <summary>
		/// This function creates a floor label.
		/// </summary>
		/// <param name="position">Position for the floor label.</param>
		/// <param name="fontDirection">Font direction for the label.</param>
		/// <param name="alwaysShowTextAsLeftAligned">Should the label always render as left-aligned text.</param>
		/// <returns>Newly created floor label.</returns>
		/// <exclude />
		public x.FloorLabel CreateFloorLabel(AldaLix.Vector3 position, AldaLix.Vector3 fontDirection, bool alwaysShowTextAsLeftAligned)
		{
			return this.A(new x.FloorLabel(position, fontDirection, this), alwaysShowTextAsLeftAligned);
		}


		/// <summary>
		/// This function creates a geometry object.
		/// </summary>
		/// <param name="position">Position of the geometry.</param>
		/// <param name="scale">Scale to apply to the geometry.</param>
		/// <param name="geometry">The geometry object to wrap.</param>
		/// <returns>Newly created geometry object.</returns>
		public Materials.GeometryObject CreateGeometry(AldaLix.Vector3 position, System.Double scale, AldaLix.IGeometrySource geometry)
		{
			return this.A(new Materials.GeometryObject(position, scale, geometry, this));
		}

		/// <summary>
		/// This function creates a geometry object.
		/// </summary>
		/// <param name="position">Position of the geometry.</param>
		/// <param name="scale">Scale to apply to the geometry.</param>
		/// <param name="geometry">The geometry object to wrap.</param>
		/// <param name="clone">This parameter determines whether or not to clone the geometry object</param>
		/// <returns>Newly created geometry object.</returns>
		/// <exclude />
		public Materials.GeometryObject CreateGeometry(AldaLix.Vector3 position, System.Double scale, AldaLix.IGeometrySource geometry, bool clone)
		{
			return this.A(new Materials.GeometryObject(position, scale, geometry, this), clone);
		}

		/// <summary>
		/// Gets or sets the default flow material.
		/// </summary>
		public virtual FlowMaterial DefaultFlowMaterial { get { return this.flowMaterial; } set { this.flowMaterial = value; } }

		/// <summary>
		/// Records a move of an existing child to a new index. Nothing moves until
		/// ApplyPendingInsertions runs after a successful read of the Graphics element.
		/// </summary>
		internal void QueueInsertion(IDisplayObject item, int index)
		{
			this.pendingInsertions.Add(System.Tuple.Create(item, index));
		}

		/// <summary>
		/// Moves queued children to their recorded indices in one pass. The queue is always
		/// emptied, whether or not anything moved.
		/// </summary>
		private void ApplyPendingInsertions()
		{
			if (this.pendingInsertions.Count == 0)
				return;

			// If any recorded index is negative, the whole batch is dropped and no child moves.
			if (this.pendingInsertions.Any(x => x.Item2 < 0))
			{
				this.pendingInsertions.Clear();
				return;
			}

			// Sorting by target index ascending means earlier inserts can't shift later ones out
			// of place. For example, targets 1 and 3 on five children land at exactly 1 and 3.
			this.pendingInsertions.Sort((x, y) => x.Item2.CompareTo(y.Item2));

			// Every queued item is taken out first so that all target indices refer to the list
			// without them. Only items that were actually found get reinserted.
			var wasRemovedWhileSorting = new bool[this.pendingInsertions.Count];

			int index = 0;

			foreach (var pair in this.pendingInsertions)
			{
				wasRemovedWhileSorting[index] = this.M().Remove(pair.Item1);
				index++;
			}

			index = 0;

			foreach (var pair in this.pendingInsertions)
			{
				if (wasRemovedWhileSorting[index])
				{
					// If the target is past the end of the shrunk list, Insert would throw, so the
					// item is appended instead.
					if (this.M().Count < pair.Item2)
					{
						this.M().Add(pair.Item1);
					}
					else
					{
						this.M().Insert(pair.Item2, pair.Item1);
					}
				}

				index++;
			}

			this.pendingInsertions.Clear();
		}

		/// <summary>
		/// Makes an empty placeholder of the named kind, which then reads its own state from XML.
		/// The zero vertices only satisfy the constructors' vertex counts (three for closed shapes,
		/// two for open ones). The false passed to A distinguishes these from the public Create
		/// methods. Unknown names return null, so the caller treats the element as not handled.
		/// </summary>
		protected override global::AgentPopulations.IXmlPersistable CreateReaderFromName(System.String name, System.Xml.XmlReader reader, ItemReader itemReader)
		{
			switch (name)
			{
				case "Rectangle":
					return this.A(new Curves.RectangleShape(AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO, this), false);
				case Curves.EllipseShape.EllipseElementName:
					return this.A(new Curves.EllipseShape(AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO, this), false);
				case "Polygon":
					return this.A(new Curves.PolygonShape(new System.Collections.Generic.List<AldaLix.Vector3> { AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO }, this), false);
				case "ClosedCurve":
					return this.A(new Curves.ClosedCurve(new System.Collections.Generic.List<AldaLix.Vector3> { AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO }, this), false);
				case "Line":
					return this.A(new Curves.LineShape(new System.Collections.Generic.List<AldaLix.Vector3> { AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO }, this), false);
				case "Curve":
					return this.A(new Curves.Curve(new System.Collections.Generic.List<AldaLix.Vector3> { AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO }, this), false);
				case "FloatingLabel":
					return this.A(new ReplenishmentPolicies.FloatingLabel(AldaLix.Vector3.ZERO, this), false);
				case "FloorLabel":
					return this.A(new x.FloorLabel(AldaLix.Vector3.ZERO, AldaLix.Vector3.ZERO, this), false);
				case "Geometry":
					// The geometry starts with a scale of 1.0 and no source. Both are expected to
					// come from the XML.
					return this.A(new Materials.GeometryObject(AldaLix.Vector3.ZERO, 1.0, null, this), false);
				case "SymbolInstance":
					return this.A(new ReplenishmentPolicies.GroupItem(AldaLix.Vector3.ZERO, null, this, this.C()), false);
				default:
					return null;
			}
		}

		protected virtual System.Boolean HasAdditionalContentToWriteToXml => false;

		protected override void WriteBodyToXml(System.Xml.XmlWriter writer, ItemWriter itemWriter)
		{
			base.WriteBodyToXml(writer, itemWriter);

			if (this.DefaultFlowMaterial != null)
			{
				writer.WriteStartElement(DefaultFlowMaterialElement);
				this.DefaultFlowMaterial.b(writer, itemWriter);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Keep this in step with WriteBodyToXml. A group whose only content is a default flow
		/// material must still produce a Graphics element.
		/// </summary>
		public override System.Boolean HasXMLToWrite => base.HasXMLToWrite || this.HasAdditionalContentToWriteToXml || this.DefaultFlowMaterial != null;

		/// <summary>
		/// Writes a single Graphics element holding each persistable child, followed by the group's
		/// own body. Children that report IsAttached are skipped, and nothing at all is written
		/// when HasXMLToWrite is false.
		/// </summary>
		public void WriteChildrenToXml(System.Xml.XmlWriter writer, ItemWriter itemWriter)
		{
			if (this.HasXMLToWrite)
			{
				writer.WriteStartElement(GraphicsElement);

				// Write all children 
				foreach (IDisplayObject renderable in this.M())
				{
					global::AgentPopulations.IXmlPersistable node = renderable as global::AgentPopulations.IXmlPersistable;
					System.Boolean shouldWrite = true;

					var attachedObject = renderable as Layout.IAttachable;

					if (attachedObject is Layout.IAttachable && attachedObject.IsAttached)
						shouldWrite = false;

					if (node != null && shouldWrite)
					{
						node.WriteToXml(writer, itemWriter);
					}
				}

				this.WriteBodyToXml(writer, itemWriter);

				writer.WriteEndElement();
			}
		}

		protected override System.Boolean ReadBodyFromXml(System.Xml.XmlReader reader, ItemReader itemReader)
		{
			if (base.ReadBodyFromXml(reader, itemReader))
				return true;

			// A DefaultFlowMaterial element is consumed here. The material is applied through a
			// callback once it has been read.
			if (Parsing.XmlHelper.A(reader, DefaultFlowMaterialElement, null, materialReader => FlowMaterial.A(materialReader, itemReader, defaultFlowMaterial =>
			{
				this.DefaultFlowMaterial = defaultFlowMaterial;
			})))
				return true;

			return false;
		}

		protected virtual void ReadAttributesFromXml(System.Xml.XmlReader reader, ItemReader itemReader)
		{
		}

		/// <summary>
		/// Reads the Graphics element. Each child node goes first to the body reader and then to
		/// object creation. Queued reorders are applied only when the whole element has been read
		/// successfully.
		/// </summary>
		public bool ReadChildrenFromXml(System.Xml.XmlReader reader, ItemReader itemReader)
		{
			var result = Parsing.XmlHelper.A(reader, GraphicsElement, x =>
			{
				this.ReadAttributesFromXml(x, itemReader);

			},
			x =>
			{
				if (this.ReadBodyFromXml(reader, itemReader))
					return true;

				if (this.CreateObjectFromXml(reader, itemReader) != null)
					return true;

				return false;
			});

			if (result)
				this.ApplyPendingInsertions();

			return result;
		}
	}
}
