using System.Collections.Generic;
using System.Xml;

namespace App.Drawing
{
	using ChangeKind = AgentPopulations.ChangeKind;
	using PropertyGrid;
	using App.ModelHelper;
	using AgentPopulations;
	using Presentation;
	using AldaLix;
	using Displays;

	/// <summary>
	/// Common base class for objects in the model.
	/// </summary>
	internal abstract class Shape : Displays.IDisplayContainer, AgentPopulations.IPositionedObject, Presentation.IRectangleEditor, AgentPopulations.IMaterialSetter, AgentPopulations.IXmlPersistable, AgentPopulations.IRotatable, AgentPopulations.IExternalViewOption, IOwnershipCheck, AgentPopulations.ILockable
	{
		/// <summary>
		/// Value of the <see cref="GetWidth" /> result.
		/// </summary>
		private double width;

		/// <summary>
		/// Value of the <see cref="GetCenter" /> result.
		/// </summary>
		private Vector3 center;

		/// <summary>
		/// Value of the <see cref="GetLength" /> result.
		/// </summary>
		private double length;

		/// <summary>
		/// Value of the <see cref="Rotation" />
		/// property.
		/// </summary>
		private double rotation;

		/// <summary>
		/// Value of the <see cref="EditsLocked" />
		/// property.
		/// </summary>
		private bool editsLocked;

		/// <summary>
		/// The context associated with this instance.
		/// </summary>
		protected ChangeKind context;

		/// <summary>
		/// A handle builder class.
		/// </summary>
		private HandleSet handleSet;

		/// <summary>
		/// True if the cached bounding box is up to date, false otherwise.
		/// </summary>
		private bool boundsValid;

		/// <summary>
		/// The cached bounding box.
		/// </summary>
		private AldaLix.AxisAlignedBox boundingBox;

		/// <summary>
		/// List of decorations to apply to this object, or an empty list if there are no
		/// decorations.
		/// </summary>
		private List<SurfaceAddress> decorations;

		/// <summary>
		/// Value of the <see cref="UseInExternalView" />
		/// property.
		/// </summary>
		private bool useInExternalView;

		/// <summary>
		/// Gets the XML element name to use for this object.
		/// </summary>
		/// <value>The name of the XML element.</value>
		protected abstract string XmlElementName
		{
			get;
		}

		/// <summary>
		/// Gets the current center.
		/// </summary>
		/// <value>Center of the model object.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public Vector3 GetCenter()
		{
			return this.center;
		}

		/// <summary>
		/// Sets the current center.
		/// </summary>
		/// <param name="value">New center for the model object.</param>
		[System.Runtime.CompilerServices.SpecialName]
		protected void SetCenter(Vector3 value)
		{
			this.center = value;
		}

		/// <summary>
		/// Gets the current width.
		/// </summary>
		/// <value>Width of the model object.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public double GetWidth()
		{
			return this.width;
		}

		/// <summary>
		/// Gets the current length.
		/// </summary>
		/// <value>The length.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public double GetLength()
		{
			return this.length;
		}

		/// <summary>
		/// Gets the extra width.
		/// </summary>
		/// <value>The extra width.</value>
		protected virtual double ExtraWidth
		{
			get
			{
				return 0d;
			}
		}

		/// <summary>
		/// Gets the extra length.
		/// </summary>
		/// <value>The extra length.</value>
		protected virtual double ExtraHeight
		{
			get
			{
				return 0d;
			}
		}

		/// <summary>
		/// This is the starting location for rendering the object.
		/// </summary>
		/// <value>The render start.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public Vector3 GetMinCorner()
		{
			// The corners ignore rotation and y. They are the unrotated extents around the center
			// in the x-z plane.
			return new Vector3(this.GetCenter().x - this.GetWidth() / 2d, 0d, this.GetCenter().z - this.GetLength() / 2d);
		}

		/// <summary>
		/// This is the ending location for rendering the object.
		/// </summary>
		/// <value>The render stop.</value>
		[System.Runtime.CompilerServices.SpecialName]
		public Vector3 GetMaxCorner()
		{
			return new Vector3(this.GetCenter().x + this.GetWidth() / 2d, 0d, this.GetCenter().z + this.GetLength() / 2d);
		}

		/// <summary>
		/// Gets or sets the width of this shape.
		/// </summary>
		/// <value>The width.</value>
		double Presentation.IRectangleEditor.Width
		{
			get
			{
				// The editor sees the stored width plus ExtraWidth, and the setter subtracts it
				// again, so the stored value excludes the outline. For example, with line width 2,
				// an editor width of 10 stores 8.
				return this.width + this.ExtraWidth;
			}
			set
			{
				this.width = value - this.ExtraWidth;
				// Any geometric change invalidates the cached bounding box.
				this.boundsValid = false;
			}
		}

		/// <summary>
		/// Gets or sets the length of this shape.
		/// </summary>
		/// <value>The length.</value>
		double Presentation.IRectangleEditor.Length
		{
			get
			{
				return this.length + this.ExtraHeight;
			}
			set
			{
				this.length = value - this.ExtraHeight;
				this.boundsValid = false;
			}
		}

		/// <summary>
		/// Gets or sets the center of this shape.
		/// </summary>
		/// <value>The center.</value>
		Vector3 Presentation.IRectangleEditor.Center
		{
			get
			{
				return this.center;
			}
			set
			{
				this.center = value;
				this.boundsValid = false;
			}
		}

		/// <summary>
		/// Gets the rotation.
		/// </summary>
		/// <value>The rotation.</value>
		[System.Runtime.CompilerServices.SpecialName]
		private double GetRotation()
		{
			return this.rotation;
		}

		/// <summary>
		/// Sets the rotation.
		/// </summary>
		/// <param name="value">The new rotation.</param>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetRotation(double value)
		{
			this.rotation = value;
			// This private setter does not notify the context. Only the public Rotation setter
			// does.
			this.boundsValid = false;
		}

		/// <summary>
		/// Gets or sets the rotation, in radian, angle.
		/// </summary>
		/// <value>The rotation.</value>
		double Presentation.IRectangleEditor.RectangleRotation
		{
			get
			{
				return this.GetRotation();
			}
			set
			{
				this.SetRotation(value);
			}
		}

		/// <summary>
		/// Gets or sets the rotation relative to its sibling object in the model.
		/// </summary>
		public double Rotation
		{
			get
			{
				return this.GetRotation();
			}
			set
			{
				this.SetRotation(value);
				// The context may be null here, unlike the other setters, which assume it is set.
				if (this.context != null)
				{
					this.context.NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
				}
			}
		}

		/// <summary>
		/// Gets the context for this object.
		/// </summary>
		public ChangeKind Context
		{
			get
			{
				return this.context;
			}
		}

		/// <summary>
		/// Gets the drawing tool interaction target.
		/// </summary>
		public Displays.IDisplayContainer InteractionObject
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Deletes this instance.
		/// </summary>
		public virtual void Delete(ChangeKind changeContext)
		{
			if (changeContext != null)
			{
				changeContext.B(this, ChangeKind.RemoveKind.EFX);
			}
		}

		/// <summary>
		/// Gets the handle builder.
		/// </summary>
		/// <value>The handle builder.</value>
		[System.Runtime.CompilerServices.SpecialName]
		private HandleSet GetHandleSet()
		{
			if (this.handleSet == null)
			{
				// Created lazily on first use and reused afterwards.
				this.handleSet = new HandleSet(this, HandleSet.RectangleKind.EJx, HandleSet.HandlePlacement.EJy);
			}
			return this.handleSet;
		}

		/// <summary>
		/// Gets the handles for this instance.
		/// </summary>
		public List<ILinkNode> Handles
		{
			get
			{
				return this.GetHandleSet().a();
			}
		}

		/// <summary>
		/// Gets the 3D handle height to use for the bounding box in the editor.
		/// </summary>
		/// <value>The 3D handle height.</value>
		protected virtual double HandleHeight
		{
			get
			{
				return 0.1;
			}
		}

		/// <summary>
		/// Marks the cached bounding box of this instance as out of date.
		/// </summary>
		protected void MarkBoundsDirty()
		{
			this.boundsValid = false;
		}

		/// <summary>
		/// Gets the bounding box.
		/// </summary>
		/// <value>The bounding box.</value>
		public AxisAlignedBox BoundingBox
		{
			get
			{
				// The box is rebuilt only after a geometry change, from the eight handle
				// positions.
				if (!this.boundsValid)
				{
					this.boundingBox = new AxisAlignedBox();
					for (int i = 0; i < 8; i++)
					{
						this.boundingBox.Merge(this.GetHandleSet().A(i));
					}
					// One extra point raised by HandleHeight gives the box vertical extent. For a
					// flat shape, HandleHeight is 0.1.
					this.boundingBox.Merge(this.GetHandleSet().A(0) + new Vector3(0.0, this.HandleHeight, 0.0));
					this.boundsValid = true;
				}
				return this.boundingBox;
			}
		}

		/// <summary>
		/// Incrementally moves the center of the model object while flagging the drawn position of
		/// the model as being dirty.
		/// </summary>
		/// <param name="amount">
		/// The positional amount to adjust the center by.  All components of the vector will be changed.
		/// </param>
		protected void Translate(Vector3 amount)
		{
			this.center += amount;
			this.boundsValid = false;
		}

		/// <summary>
		/// Offsets the entity by the specified amount.
		/// </summary>
		/// <param name="amount">The amount to offset.</param>
		/// <param name="alignment">The alignment to use.</param>
		public void Offset(Vector3 amount, SymbolAlignment alignment)
		{
			this.Translate(amount);
			this.context.NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
		}

		/// <summary>
		/// Gets the position of the entity.
		/// </summary>
		public Vector3 Position
		{
			get
			{
				return this.center;
			}
		}

		/// <summary>
		/// Applies a material at a specific index.
		/// </summary>
		/// <param name="path">Objects comprising the 3D model.</param>
		/// <param name="surfaceId">Index to set.</param>
		/// <param name="material">Material to apply.</param>
		/// <returns>
		/// The material previously applied at the index.
		/// </returns>
		public ObjectHandle? SetMaterial(System.Collections.Generic.IList<IDisplayContainer> path, int surfaceId, ObjectHandle material)
		{
			MaterialBase previous = null;
			// Each surface id holds at most one decoration. A new material replaces the previous
			// one for that id.
			int existingIndex = this.decorations.FindIndex((SurfaceAddress decoration) => decoration.SurfaceId == surfaceId);
			if (existingIndex != -1)
			{
				previous = this.decorations[existingIndex].Decorator;
				this.decorations.RemoveAt(existingIndex);
			}
			// A null material is still recorded. It clears that surface at the next
			// ApplyDecorations, which then removes the entry.
			this.decorations.Add(new SurfaceAddress { SurfaceId = surfaceId, Decorator = (MaterialBase)material });
			this.context.NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
			// Returns a null previous when the surface had no material before.
			return new ObjectHandle?((ObjectHandle)previous);
		}

		/// <summary>
		/// Applies the materials specified with <see cref="SetMaterial"></see> to the specified display.
		/// </summary>
		/// <param name="element">The root graphic display to update.</param>
		/// <param name="scene">The current element rendering provider.</param>
		protected void ApplyDecorations(IDrawingElement element, IModelScene scene)
		{
			// The element must support material assignment, because the cast result is used
			// without a null check.
			IMaterialAssigner assigner = element as IMaterialAssigner;
			foreach (SurfaceAddress decoration in this.decorations)
			{
				assigner.SetMaterial(null, decoration.SurfaceId, (decoration.Decorator == null) ? null : decoration.Decorator.GetMaterial(scene.MaterialProvider));
			}
			// Null entries have now cleared their surfaces, so they are dropped. Only real
			// materials are kept and saved.
			this.decorations.RemoveAll((SurfaceAddress decoration) => decoration.Decorator == null);
		}

		/// <summary>
		/// Writes the attributes to XML.
		/// </summary>
		/// <param name="writer">The XmlWriter to use.</param>
		/// <param name="modelWriter">The ModelEntity context.</param>
		protected virtual void WriteAttributesToXml(System.Xml.XmlWriter writer, ModelWriter modelWriter)
		{
			Parsing.XmlHelper.a(writer, "Center", GeometryConverter.FormatVector(this.center));
			Parsing.XmlHelper.A(writer, "Width", this.width, 0d);
			Parsing.XmlHelper.A(writer, "Height", this.length, 0d);
			Parsing.XmlHelper.A(writer, "Rotation", this.rotation, 0d);
			Parsing.XmlHelper.B(writer, "Layer", this.context.GetLayer(this));
			Parsing.XmlHelper.A(writer, "ExternallyVisible", this.UseInExternalView);
			Parsing.XmlHelper.A(writer, "Locked", this.EditsLocked);
		}

		/// <summary>
		/// Writes the children elements to the XML
		/// </summary>
		/// <param name="writer">The XmlWriter.</param>
		/// <param name="modelWriter">The ModelEntity context.</param>
		protected virtual void WriteBodyToXml(System.Xml.XmlWriter writer, ModelWriter modelWriter)
		{
			// The Decorations element is written only when at least one decoration exists.
			if (this.decorations != null && this.decorations.Count > 0)
			{
				writer.WriteStartElement("Decorations");
				foreach (SurfaceAddress decoration in this.decorations)
				{
					decoration.WriteXml(writer, modelWriter, this.context);
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes to XML.
		/// </summary>
		/// <param name="writer">The XmlWriter.</param>
		/// <param name="modelWriter">The ModelEntity context.</param>
		public void WriteToXml(System.Xml.XmlWriter writer, ModelWriter modelWriter)
		{
			// Attributes must be written before any child element, so WriteBodyToXml always comes
			// second.
			writer.WriteStartElement(this.XmlElementName);
			WriteAttributesToXml(writer, modelWriter);
			WriteBodyToXml(writer, modelWriter);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the attributes from XML.
		/// </summary>
		/// <param name="reader">The XmlReader.</param>
		/// <param name="modelReader">The context to use when reading.</param>
		protected virtual void ReadAttributesFromXml(System.Xml.XmlReader reader, ModelReader modelReader)
		{
			string attribute;
			attribute = reader.GetAttribute("Center");
			if (!string.IsNullOrEmpty(attribute))
			{
				Vector3 vector = GeometryConverter.ParseVector(attribute);
				this.center = vector;
			}
			Parsing.XmlHelper.A(reader, "Width", new System.Action<double>(this.ReadWidth));
			Parsing.XmlHelper.A(reader, "Height", new System.Action<double>(this.ReadLength));
			Parsing.XmlHelper.A(reader, "Rotation", new System.Action<double>(this.ReadRotation));
			Parsing.XmlHelper.A(reader, "Layer", new System.Action<string>(this.ReadLayer));
			// ExternallyVisible defaults to false when loading but true for new shapes. A file
			// without the attribute loads as not visible.
			this.useInExternalView = false;
			Parsing.XmlHelper.A(reader, "ExternallyVisible", new System.Action<bool>(this.ReadExternallyVisible));
			Parsing.XmlHelper.A(reader, "Locked", new System.Action<bool>(this.ReadLocked));
		}

		/// <summary>
		/// Reads the children portion of the XML
		/// </summary>
		/// <param name="reader">The XmlReader.</param>
		/// <param name="modelReader">The context to use when reading.</param>
		/// <returns>True if read successfully, false if an unknown element was encountered.</returns>
		protected virtual bool ReadBodyFromXml(System.Xml.XmlReader reader, ModelReader modelReader)
		{
			return Parsing.XmlHelper.A(reader, "Decorations", (Parsing.XmlHelper.ElementReadAction)null, delegate (System.Xml.XmlReader decorationsReader)
			{
				// The outer reader is passed rather than decorationsReader. The list is created
				// only if a decoration is read.
				return SurfaceAddress.ReadXml(reader, modelReader, () => this.context, delegate (SurfaceAddress decoration)
				{
					if (this.decorations == null)
					{
						this.decorations = new List<SurfaceAddress>();
					}
					this.decorations.Add(decoration);
				});
			});
		}

		/// <summary>
		/// Reads from XML.
		/// </summary>
		/// <param name="reader">The XmlReader.</param>
		/// <param name="modelReader">The context to use when reading.</param>
		public void ReadFromXml(System.Xml.XmlReader reader, ModelReader modelReader)
		{
			Parsing.XmlHelper.A(reader, this.XmlElementName, delegate (System.Xml.XmlReader elementReader)
			{
				ReadAttributesFromXml(elementReader, modelReader);
			}, (System.Xml.XmlReader elementReader) => ReadBodyFromXml(elementReader, modelReader));
			// Values read from XML bypass the setters, so the cached bounds are invalidated once
			// here.
			this.MarkBoundsDirty();
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use this shape in the external view.
		/// </summary>
		/// <value>
		///   <c>true</c> if use in external view; otherwise, <c>false</c>.
		/// </value>
		public bool UseInExternalView
		{
			get
			{
				return this.useInExternalView;
			}
			set
			{
				this.useInExternalView = value;
				// This uses a different change kind from the geometry and style setters.
				this.context.NotifyChanged(this, ChangeKind.ObjectChangeKind.Efd, true);
			}
		}

		/// <summary>
		/// Determines whether this object is owned by the specified owner.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <returns>If owned by the specified owner</returns>
		public bool IsOwnedBy(App.Model.PropertyGridContext owner)
		{
			return this.context.IsAssociatedWith(owner);
		}

		/// <summary>
		/// Gets or sets a value indicating whether editing of this model object is locked.
		/// </summary>
		/// <value><c>true</c> if editing is locked; otherwise, <c>false</c>.</value>
		public bool EditsLocked
		{
			get
			{
				return this.editsLocked;
			}
			set
			{
				// Setting this does not raise a change notification.
				this.editsLocked = value;
			}
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadWidth(double value)
		{
			this.width = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadLength(double value)
		{
			this.length = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadRotation(double value)
		{
			this.rotation = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadLayer(string value)
		{
			// Layer assignment is delegated to the context.
			this.context.A(this, value);
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadExternallyVisible(bool value)
		{
			this.useInExternalView = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadLocked(bool value)
		{
			this.EditsLocked = value;
		}

		/// <summary> Initializes a new instance of the <see cref="Shape" /> class. </summary>
		public Shape(Vector3 point0, Vector3 point1, GraphicsContainer context)
		{
			this.decorations = new List<SurfaceAddress>();
			this.useInExternalView = true;
			// This uses the same midpoint and absolute-size rule as the collector preview, so the
			// created shape matches the last preview. For example, (1,0,5) and (3,0,1) give center
			// (2,0,3), width 2, length 4.
			Vector3 extent = point1 - point0;
			this.center = point0 + extent * 0.5;
			this.width = System.Math.Abs(extent.x);
			this.length = System.Math.Abs(extent.z);
			this.context = context;
		}

		/// <summary> Creates a new instance of the display class for this instance. </summary>
		/// <param name="scene">The drawing engine.</param>
		/// <param name="changeContext">The level of detail.</param>
		/// <param name="role">The display role.</param>
		/// <param name="offset">The offset.</param>
		/// <returns>The created display.</returns>
		public abstract IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind changeContext, DisplayRole role, Vector3 offset);
	}
}

namespace App.Drawing
{
	using System;
	using System.Collections.Generic;
	using AgentPopulations;
	using AldaLix;
	using Displays;
	using Presentation;

	/// <summary>
	/// The eight resize handles of a rectangle in the XZ plane, made lazily by the rectangle they
	/// belong to: the four corners (0 to 3) and the middles of the four sides (4 to 7), placed
	/// about the rectangle's center, turned by its rotation (in radians, about the Y axis) and
	/// standing at the center's height. Dragging a handle resizes the rectangle with the opposite
	/// corner or side held where it is; a side handle changes one dimension only.
	/// </summary>
	internal sealed class HandleSet
	{
		/// <summary>The kind of rectangle the handles are made for: a shape (EJx) or a graphic (EJY).</summary>
		internal enum RectangleKind
		{
			EJx,
			EJY,
		}

		/// <summary>Where the handles stand: on the rectangle's footprint.</summary>
		internal enum HandlePlacement
		{
			EJy,
		}

		/// <summary>The corner or side each handle stands at, as multiples of the width and the length.</summary>
		private static readonly double[,] Placement =
		{
			{ -0.5, -0.5 }, { 0.5, -0.5 }, { 0.5, 0.5 }, { -0.5, 0.5 },
			{ 0.0, -0.5 }, { 0.5, 0.0 }, { 0.0, 0.5 }, { -0.5, 0.0 },
		};

		private readonly IRectangleEditor owner;

		private readonly RectangleKind kind;

		private readonly HandlePlacement placement;

		private List<ILinkNode> handles;

		public HandleSet(IRectangleEditor owner, RectangleKind kind, HandlePlacement placement)
		{
			this.owner = owner;
			this.kind = kind;
			this.placement = placement;
		}

		/// <summary>The handles, made on first use and kept.</summary>
		public List<ILinkNode> a()
		{
			if (handles == null)
			{
				handles = new List<ILinkNode>();
				for (int i = 0; i < 8; i++)
				{
					handles.Add(new BoxHandle(this, i));
				}
			}
			return handles;
		}

		/// <summary>Where handle i stands now.</summary>
		public Vector3 A(int i)
		{
			return owner.Center + ToWorld(Placement[i, 0] * owner.Width, Placement[i, 1] * owner.Length);
		}

		/// <summary>A point of the rectangle's own frame (along its width and its length) as an offset in the model.</summary>
		private Vector3 ToWorld(double alongWidth, double alongLength)
		{
			return new Quaternion(new Radian(owner.RectangleRotation), Vector3.UNIT_Y) * new Vector3(alongWidth, 0, alongLength);
		}

		/// <summary>
		/// Moves handle i by the given amount: the drag is taken in the rectangle's own frame, the
		/// dimensions the handle stands on change by it and the center moves by half of it, so the
		/// opposite corner or side stays put.
		/// </summary>
		private void Move(int i, Vector3 delta)
		{
			Vector3 local = new Quaternion(new Radian(-owner.RectangleRotation), Vector3.UNIT_Y) * delta;
			double widthSign = Math.Sign(Placement[i, 0]);
			double lengthSign = Math.Sign(Placement[i, 1]);
			double widthChange = widthSign * local.x;
			double lengthChange = lengthSign * local.z;
			owner.Width = owner.Width + widthChange;
			owner.Length = owner.Length + lengthChange;
			owner.Center = owner.Center + ToWorld(widthSign * widthChange / 2.0, lengthSign * lengthChange / 2.0);
		}

		/// <summary>One handle: its place is read from the rectangle each time, so it follows every change.</summary>
		private sealed class BoxHandle : ILinkNode
		{
			private readonly HandleSet set;

			private readonly int index;

			public BoxHandle(HandleSet set, int index)
			{
				this.set = set;
				this.index = index;
			}

			public IDisplayContainer ReferencedNode => set.owner.InteractionObject;

			public Vector3 Position => set.A(index);

			public void Offset(Vector3 delta, SymbolAlignment alignment)
			{
				set.Move(index, delta);
			}

			/// <summary>The rectangle's center and size, which a drag of the handle changes.</summary>
			public object GetRestoreData()
			{
				return Tuple.Create(set.owner.Center, set.owner.Width, set.owner.Length);
			}

			public void RestoreTo(object data)
			{
				if (data is Tuple<Vector3, double, double> state)
				{
					set.owner.Center = state.Item1;
					set.owner.Width = state.Item2;
					set.owner.Length = state.Item3;
				}
			}

			public bool Equals(ILinkNode other)
			{
				return other is BoxHandle handle && handle.set == set && handle.index == index;
			}

			public override bool Equals(object other)
			{
				return Equals(other as ILinkNode);
			}

			public override int GetHashCode()
			{
				return set.GetHashCode() ^ index;
			}
		}
	}
}
