namespace Displays
{
	/// <summary>
	/// Abstract base class for the two-point drag shape collectors.
	/// </summary>
	/// <typeparam name="T0">The rectangle type.</typeparam>
	internal abstract class RectangleCollectorBase<T0> : App.Model2.ICollectionTool where T0 : class
	{
		/// <summary>
		/// Preview graphic shown while the second corner is dragged; null whenever no collection is
		/// in progress.
		/// </summary>
		private T0 rectangle;

		private GraphicsContainer context;

		/// <summary>
		/// Holds at most two corners: the first click and the second click. It is cleared after
		/// each finished or cancelled collection.
		/// </summary>
		protected System.Collections.Generic.List<AldaLix.Vector3> collectedPoints;

		/// <summary>
		/// Moves the rectangle to the given center position.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="center">The new center.</param>
		protected abstract void MoveTo(T0 rectangle, AldaLix.Vector3 center);

		/// <summary>
		/// Set the parameters on the given rectangle.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="width">New width.</param>
		/// <param name="height">New height.</param>
		/// <param name="rotation">New rotation angle.</param>
		protected abstract void SetRectangleParams(T0 rectangle, double width, double height, double rotation);

		/// <summary>
		/// Create the rectangle.
		/// </summary>
		/// <param name="scene">Display.</param>
		/// <returns>  A rectangle. </returns>
		protected abstract T0 CreateRectangle(App.ModelHelper.IModelScene scene);

		/// <summary>
		/// Create the object.
		/// </summary>
		/// <param name="context">Model context.</param>
		/// <returns>  An object. </returns>
		protected abstract App.Drawing.Shape CreateObject(GraphicsContainer context);

		/// <summary>
		/// Destroy the given rectangle.
		/// </summary>
		/// <param name="rectangle">The rectangle to destroy.</param>
		protected abstract void DestroyRectangleCore(T0 rectangle);

		/// <summary>
		/// Get the model context.
		/// </summary>
		/// <returns>The model context.</returns>
		[System.Runtime.CompilerServices.SpecialName]
		protected GraphicsContainer GetContext()
		{
			return this.context;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RectangleCollectorBase{T0}"></see> class.
		/// </summary>
		/// <param name="context">The model context.</param>
		public RectangleCollectorBase(GraphicsContainer context)
		{
			this.context = context;
			// Capacity 2 matches the two corners one rectangle needs.
			this.collectedPoints = new System.Collections.Generic.List<AldaLix.Vector3>(2);
		}

		/// <summary>
		/// Adjust rectangle parameters with respect to last collected point and current collected
		/// point.
		/// </summary>
		/// <param name="point">The current collected point.</param>
		private void UpdateRectangle(AldaLix.Vector3 point)
		{
			AldaLix.Vector3 extent;
			AldaLix.Vector3 center;
			// The rectangle is sized from the first corner to the current point. Only x and z are
			// used for size, so the preview lies flat in the x-z plane.
			extent = point - this.collectedPoints[0];
			// The center is the midpoint of the two corners. For example, corners (0,0,0) and
			// (4,0,-2) give the center (2,0,-1).
			center = this.collectedPoints[0] + extent * 0.5;
			this.MoveTo(this.rectangle, center);
			// Abs makes dragging in any direction give a positive size. In the example above, the
			// width is 4 and the height is 2. Rotation is always 0 during collection.
			this.SetRectangleParams(this.rectangle, System.Math.Abs(extent.x), System.Math.Abs(extent.z), 0d);
		}

		/// <summary>
		/// Collect a point for this collector.
		/// </summary>
		/// <param name="point">The new position of the collected point.</param>
		/// <param name="target">The measure </param>
		/// <param name="host">The result of the collector.</param>
		/// <returns> The collection status. </returns>
		public App.Model2.TargetSet CollectPoint(AldaLix.Vector3 point, IDisplayContainer target, App.Model2.IConstructionHost host)
		{
			// The first click creates the preview as a zero-size rectangle at that point. Later
			// clicks resize the existing preview instead.
			if (this.collectedPoints.Count == 0)
			{
				this.rectangle = this.CreateRectangle(this.context.Htr);
				this.MoveTo(this.rectangle, point);
				this.SetRectangleParams(this.rectangle, 0d, 0d, 0d);
			}
			else
			{
				this.UpdateRectangle(point);
			}
			// The point is added after the update, so collectedPoints[0] always holds the first
			// corner that UpdateRectangle measures from.
			this.collectedPoints.Add(point);
			// After one point, the collector keeps collecting. The second point completes the
			// shape.
			if (this.collectedPoints.Count < 2)
			{
				return App.Model2.TargetSet.Cwi;
			}
			// The preview is destroyed before the final object is created, so the two are never
			// shown together.
			this.DestroyRectangle();
			App.Drawing.Shape shape;
			shape = this.CreateObject(this.context);
			// CreateObject reads collectedPoints, so the reset must come after it. The reset
			// leaves the collector ready for a new rectangle.
			this.CancelCollection();
			return App.Model2.TargetSet.A(shape);
		}

		/// <summary>
		/// Adjust the last added point in the collector, as well as any other aspects of the last
		/// collected rectangle.
		/// </summary>
		/// <param name="point">The new position of the last collected point.</param>
		/// <param name="host">The measure </param>
		public void AdjustLastPoint(AldaLix.Vector3 point, App.Model2.IConstructionHost host)
		{
			// This only has effect while exactly one corner is fixed. With no points there is no
			// preview to adjust.
			if (this.collectedPoints.Count == 1)
			{
				this.UpdateRectangle(point);
			}
		}

		/// <summary>
		/// Finish the collection operation by default without returning a result object.
		/// </summary>
		/// <param name="changeContext">The level of the last collected point.</param>
		/// <param name="point">The position of the last collected point.</param>
		/// <returns> The result of the collection operation. </returns>
		public App.Model2.OptionalTarget FinishCollection(AgentPopulations.ChangeKind changeContext, AldaLix.Vector3 point)
		{
			// Finishing early discards any partial rectangle and returns no shape.
			this.CancelCollection();
			return App.Model2.OptionalTarget.CwL;
		}

		/// <summary>
		/// Clean up the rectangle graphic that was being modified during collection.
		/// </summary>
		private void DestroyRectangle()
		{
			if (this.rectangle != null)
			{
				this.DestroyRectangleCore(this.rectangle);
				// Clearing the field keeps DestroyRectangleCore from running twice on the same
				// graphic.
				this.rectangle = default(T0);
			}
		}

		/// <summary>
		/// Cancel an ongoing collection. Default implementation simply clears out the graphics and
		/// resets the collector to its starting state.
		/// </summary>
		public void CancelCollection()
		{
			this.DestroyRectangle();
			this.collectedPoints.Clear();
		}
	}
}
