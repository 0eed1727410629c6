namespace AgentModel
{
	/// <summary>
	/// Rectangle class.
	/// </summary>
	internal class RectangleObject : App.Tokens.LineStyledShape
	{
		/// <summary> The name of the XML element for rectangles. </summary>
		internal const string RectangleXmlName = "Rectangle";

		/// <summary>
		/// Initializes a new instance of the <see cref="RectangleObject"></see> class.
		/// </summary>
		/// <param name="point0">The first defining point.</param>
		/// <param name="point1">The second defining point.</param>
		/// <param name="context">The Model context.</param>
		public RectangleObject(AldaLix.Vector3 point0, AldaLix.Vector3 point1, Displays.GraphicsContainer context) : base(point0, point1, context)
		{
		}

		/// <summary>
		///Create the specific instance of the graphic display.
		/// </summary>
		/// <param name="scene">The graphic display to use to create drawing primitives.</param>
		/// <param name="changeContext">The context of the object.</param>
		/// <param name="role">Object that represents the level information for this display.</param>
		/// <param name="offset">The offset for this instance</param>
		/// <returns>The graphic display instance.</returns>
		public override AgentPopulations.IDisplayInstance CreateDisplayInstance(App.ModelHelper.IModelScene scene, AgentPopulations.ChangeKind changeContext, AgentPopulations.DisplayRole role, AldaLix.Vector3 offset)
		{
			// Each call creates a new display bound to this rectangle. The role argument is not
			// used.
			return new RectangleObject.RectangleDisplay(this, scene, changeContext, offset);
		}

		/// <summary>
		/// Gets the name of the XML element for this XML serializable.
		/// </summary>
		/// <value>The name of the XML element.</value>
		protected override string XmlElementName
		{
			get
			{
				// This name must match on both write and read, or saved rectangles will not load
				// back.
				return RectangleXmlName;
			}
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"></see> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"></see> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return Presentation.BitmapFactory.CD();
		}

		/// <summary>
		/// Rectangle instance.
		/// </summary>
		private class RectangleDisplay : ShapeDisplay
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="RectangleDisplay"></see> class.
			/// </summary>
			/// <param name="rectangle">The rectangle object.</param>
			/// <param name="scene">The graphic display to use to create drawing primitives.</param>
			/// <param name="changeContext">The level of detail.</param>
			/// <param name="offset">The offset from the actual location.</param>
			public RectangleDisplay(RectangleObject rectangle, App.ModelHelper.IModelScene scene, AgentPopulations.ChangeKind changeContext, AldaLix.Vector3 offset) : base(rectangle, scene, changeContext, offset)
			{
			}

			/// <summary>
			/// Create the graphic for the rectangle.
			/// </summary>
			/// <param name="scene">The context to use to create drawing primitives.</param>
			/// <returns>
			/// The created rectangle graphic.
			/// </returns>
			protected override App.Expressions.ILineConfig CreateGraphic(App.ModelHelper.IModelScene scene)
			{
				// The concrete primitive is a scene rectangle. ShapeDisplay configures it from the
				// owning shape.
				return scene.CreateRectangle();
			}
		}
	}
}
