/*
 * Draws screen-space items over a 3D scene: text labels, bitmap markers and arrow indicators. Each
 * item is a bordered panel placed at the projected position of a scene node. Create and Remove
 * methods keep three lists, and PickTarget, LabelsInRegion, HitTest and Layout walk those lists.
 * Items go into one of five engine overlays, chosen by kind and visibility mode, so each group can
 * be shown or hidden together. A caller wraps rendering in TemporaryVisibility (or BeginRender),
 * which lays items out and shows the chosen overlays, then hides them again when disposed. Bitmap
 * textures are shared through a reference-counted cache.
 */
using App.ChartHosting;
using App.ModelHelper;
using System.Collections.Generic;
using OgreBindingInterfaces;
using Presentation;
using AldaLix;
using System;
using System.Drawing;
using System.Linq;

namespace App
{
	/// <summary>
	/// Items made by the Create methods stay in the lists until the matching Remove method or
	/// Dispose destroys their engine elements.
	/// </summary>
	internal sealed class SceneOverlayManager : IDisposable
	{
		/// <summary>
		/// Static, and also bumped by OverlayDisplay, so every overlay and container name gets a
		/// fresh suffix; a manager created first in the process names its overlays TextOverlay1
		/// through DirectionalOverlay5.
		/// </summary>
		private static int overlayCounter = 0;
		private readonly SceneDisplay display;
		/// <summary>
		/// Labels in Visible mode go to nodeTextOverlay, labels in Fading mode to
		/// dynamicTextOverlay, and labels in any other mode to textOverlay; bitmaps use
		/// indicatorOverlay and arrows use directionalOverlay.
		/// </summary>
		private IOgreOverlay textOverlay;
		private IOgreOverlay nodeTextOverlay;
		private IOgreOverlay dynamicTextOverlay;
		private IOgreOverlay indicatorOverlay;
		private IOgreOverlay directionalOverlay;
		/// <summary>
		/// Order matters here: Layout re-sorts this list, and both collision placement and
		/// PickTarget follow that order.
		/// </summary>
		private List<TextLabel> labels = new List<TextLabel>();
		private List<BitmapDisplay> bitmaps = new List<BitmapDisplay>();
		private List<ArrowIndicator> arrows = new List<ArrowIndicator>();

		public SceneOverlayManager(SceneDisplay sceneDisplay)
		{
			display = sceneDisplay;

			textOverlay = display.GetEngine().j().CreateOverlay("TextOverlay" + ++overlayCounter);
			nodeTextOverlay = display.GetEngine().j().CreateOverlay("TextOverlayNodes" + ++overlayCounter);
			dynamicTextOverlay = display.GetEngine().j().CreateOverlay("TextOverlayDynamic" + ++overlayCounter);
			indicatorOverlay = display.GetEngine().j().CreateOverlay("IndicatorOverlay" + ++overlayCounter);
			directionalOverlay = display.GetEngine().j().CreateOverlay("DirectionalOverlay" + ++overlayCounter);
		}

		public ILabel CreateLabel(IOgreSceneNode parentNode, IDrawingElement element, VisibilityMode mode)
		{
			IOgreOverlay overlay;

			// This mapping must match Layout's mode filter and VisibilityScope's flags, or a label
			// could be laid out while its overlay stays hidden.
			switch (mode)
			{
				case VisibilityMode.Visible:
					overlay = nodeTextOverlay;
					break;
				case VisibilityMode.Fading:
					overlay = dynamicTextOverlay;
					break;
				default:
					overlay = textOverlay;
					break;
			}


			// The label builds its engine elements now, but joins the overlay only on its first
			// Render.
			TextLabel label = new TextLabel(display, parentNode, overlay, element, mode);
			labels.Add(label);
			return label;
		}

		public void RemoveLabel(ILabel item)
		{
			// Casting an item of another type throws; an item that was already removed is not in
			// the list, so a second call disposes nothing.
			TextLabel label = (TextLabel) item;
			if (labels.Contains(label))
			{
				labels.Remove(label);
				label.Dispose();
			}
		}

        /// <summary>
        /// selectedTarget is what FindBitmapTarget reports for a click on this bitmap, and it is
        /// kept apart from element, which is what Target returns.
        /// </summary>
        public IPositioned CreateBitmap(IOgreSceneNode parentNode, IDrawingElement element, Bitmap bitmap, IDrawingElement selectedTarget = null)
		{
			// The manager is passed in so that the bitmap can take its material from the shared,
			// lazily created TextureCache.
			BitmapDisplay bitmapDisplay = new BitmapDisplay(display, this, parentNode, indicatorOverlay, element, bitmap);
			bitmapDisplay.SetSelectedTarget(selectedTarget);
			bitmaps.Add(bitmapDisplay);
			return bitmapDisplay;
		}

		public void RemoveBitmap(IPositioned item)
		{
			BitmapDisplay bitmapDisplay = (BitmapDisplay) item;
			if (bitmaps.Contains(bitmapDisplay))
			{
				bitmaps.Remove(bitmapDisplay);
				bitmapDisplay.Dispose();
			}
		}

		public ILineSegment CreateArrow(IOgreSceneNode parentNode, IDrawingElement element)
		{
			// Both ends of the arrow are zero until SetParameters is called on it.
			ArrowIndicator arrow = new ArrowIndicator(display, parentNode, directionalOverlay, element);
			arrows.Add(arrow);
			return arrow;
		}

		public void RemoveArrow(ILineSegment item)
		{
			ArrowIndicator arrow = (ArrowIndicator) item;
			if (arrows.Contains(arrow))
			{
				arrows.Remove(arrow);
				arrow.Dispose();
			}
		}

		/// <summary>
		/// Scans labels in their last sorted order and keeps only those whose mode equals mode,
		/// that contain the pixel and that have a target; the first match wins. groundPoint stays
		/// ZERO when nothing is picked.
		/// </summary>
		public IDrawingElement PickTarget(int x, int y, Ray ray, VisibilityMode mode, out Vector3 groundPoint)
		{
			groundPoint = Vector3.ZERO;
			IDrawingElement target;
			foreach (TextLabel label in labels)
			{
				if (label.GetSceneNode() == mode && label.ContainsPoint(x, y) && label.Target() != null)
				{
					if (label.Target() is global::App.Elements2.SceneGroup group)
					{
						// A group is picked on a horizontal plane (normal UNIT_Y) built from the
						// group's own translation height, not from zero.
						Plane plane = new Plane(Vector3.UNIT_Y, group.GetTranslation().y);
						var pair = ray.Intersects(plane);
						// pair.second is the distance along the ray, and GetPoint turns it into
						// the world point.
						groundPoint = ray.GetPoint(pair.second);
						target = group;
					}
					else
					{
						Plane plane = new Plane(Vector3.UNIT_Y, 0.0);
						var pair = ray.Intersects(plane);
						groundPoint = ray.GetPoint(pair.second);

						// A SceneObjectDisplay that has an AssociatedDisplayable reports that
						// displayable instead of itself.
						global::App.Elements2.SceneObjectDisplay objectDisplay = label.Target() as global::App.Elements2.SceneObjectDisplay;

						if (objectDisplay != null && objectDisplay.AssociatedDisplayable != null)
							target = objectDisplay.AssociatedDisplayable;
						else
							target = label.Target();
					}

					return target;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Returns the selected target of the first bitmap under the pixel, not its own element, so
		/// the result is null when no bitmap is hit or the hit one had no selected target set.
		/// </summary>
		internal IDrawingElement FindBitmapTarget(int x, int y)
		{
			foreach (BitmapDisplay bitmapDisplay in bitmaps)
			{
				if (bitmapDisplay.ContainsPoint(x, y) && bitmapDisplay != null)
				{
					return bitmapDisplay.GetSelectedTarget();
				}
			}

			return null;
		}

		/// <summary>
		/// Collects targets of labels whose last rendered rectangle meets the region, skipping
		/// groups and labels without a target. It returns null, not an empty array, when nothing is
		/// found.
		/// </summary>
		public IDrawingElement[] LabelsInRegion(double left, double top, double right, double bottom)
		{
			// The coordinates are truncated: left 10.7, top 5, right 30.2, bottom 25 give x 10, y
			// 5, width 19, height 20.
			Rectangle region = new Rectangle((int) left, (int) top, (int) (right - left), (int) (bottom - top));
			List<IDrawingElement> found = new List<IDrawingElement>();
			foreach (TextLabel label in labels)
			{
				if (label.Overlaps(region) && label.Target() != null && !(label.Target() is global::App.Elements2.SceneGroup))
				{
					found.Add(label.Target());
				}
			}

			if (found.Count > 0)
			{
				return found.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Places all items in pixel space for the given camera, where scaleX and scaleY are the
		/// viewport width and height. Only labels take part in overlap removal.
		/// </summary>
		public void Layout(IOgreCamera camera, double scaleX, double scaleY, bool redrawText = true, bool redrawIndicators = true, bool drawTextString = true, bool drawTextSelection = true, bool drawTextDynamic = true, bool drawIndicators = true)
		{
			if (redrawText)
			{
				// The sort puts selected labels first, then hovered ones, then non-group labels
				// ahead of group labels, then orders by text. Because occupied fills in that
				// order, earlier labels keep their screen space and later overlapping ones are
				// hidden.
				labels.Sort(new DisplayComparer());
				// The list is rebuilt on each call, so labels only collide with others placed in
				// the same pass.
				List<Rectangle> occupied = new List<Rectangle>();
				for (int index = 0; index < labels.Count; ++index)
				{
					TextLabel label = labels[index];
					// A skipped label is not rendered, so its container and lastRectangle keep
					// whatever the previous pass left, and hit tests still use that rectangle.
					switch (label.GetSceneNode())
					{
						case VisibilityMode.Hidden:
							if (!drawTextString)
								continue;
							break;

						case VisibilityMode.Visible:
							if (!drawTextSelection)
								continue;
							break;

						case VisibilityMode.Fading:
							if (!drawTextDynamic)
								continue;
							break;
					}

					label.Render(camera, scaleX, scaleY, occupied);
				}
			}
				
			// Bitmaps are laid out on every call with no collision list, so they may overlap
			// labels and each other.
			bitmaps.ForEach(bitmapDisplay => bitmapDisplay.Render(camera, scaleX, scaleY, null));

			// Arrows are laid out only when redrawIndicators is set, and also without a collision
			// list.
			if (redrawIndicators)
				arrows.ForEach(arrow => arrow.Render(camera, scaleX, scaleY, null));
		}

		/// <summary>
		/// Every item updates its hover state, because ForEach visits all of them. The result is
		/// true if any item's material changed. BitmapDisplay always reports a change, so this
		/// returns true whenever at least one bitmap exists.
		/// </summary>
		public bool HitTest(int x, int y)
		{
			bool redraw = false;

			labels.ForEach(label => { if (label.UpdateHover(x, y)) redraw = true; });
			bitmaps.ForEach(bitmapDisplay => { if (bitmapDisplay.UpdateHover(x, y)) redraw = true; });
			arrows.ForEach(arrow =>  { if (arrow.UpdateHover(x, y)) redraw = true; });

			return redraw;
		}

		/// <summary>
		/// This only turns overlays on; a false flag leaves that overlay as it was.
		/// </summary>
		private void ShowOverlays(bool drawText, bool drawTextNodes, bool drawTextD, bool drawIndicators, bool drawDirectional)
		{
			if (drawText)
			{
				textOverlay.Show();
			}

			if (drawTextNodes)
			{
				nodeTextOverlay.Show();
			}

			if (drawTextD)
			{
				dynamicTextOverlay.Show();
			}

			if (drawIndicators)
			{
				indicatorOverlay.Show();
			}

			if (drawDirectional)
			{
				directionalOverlay.Show();
			}
		}

		/// <summary>
		/// Here a true flag means hide. VisibilityScope passes the same flags it gave ShowOverlays,
		/// so it hides exactly what it showed.
		/// </summary>
		private void HideOverlays(bool drawText, bool drawTextNodes, bool drawTextDynamic, bool drawIndicators, bool drawDirectional)
		{
			if (drawText)
				textOverlay.Hide();

			if (drawTextNodes)
				nodeTextOverlay.Hide();

			if (drawTextDynamic)
				dynamicTextOverlay.Hide();

			if (drawIndicators)
				indicatorOverlay.Hide();

			if (drawDirectional)
				directionalOverlay.Hide();
		}

		/// <summary>
		/// Meant for a using block: the scope's constructor lays out and shows, and its Dispose
		/// hides. For example, drawText alone lays out Hidden-mode labels (plus all bitmaps, which
		/// Layout always renders) and shows only textOverlay.
		/// </summary>
		public IDisposable TemporaryVisibility(bool drawText, bool drawTextSelection, bool drawTextDynamic, bool drawIndicators, bool drawDirectional, IOgreCamera camera, double scaleX, double scaleY)
		{
			return new VisibilityScope(this, drawText, drawTextSelection, drawTextDynamic, drawIndicators, drawDirectional, camera, scaleX, scaleY);
		}

		// The viewport reaches the same two under the names it renders and tracks the mouse by.
		public IDisposable BeginRender(bool drawText, bool drawTextSelection, bool drawTextDynamic, bool drawIndicators, bool drawDirectional, IOgreCamera camera, double scaleX, double scaleY) => TemporaryVisibility(drawText, drawTextSelection, drawTextDynamic, drawIndicators, drawDirectional, camera, scaleX, scaleY);

		public bool UpdateHover(int x, int y) => HitTest(x, y);

		public void Dispose()
		{
			// Between the draw loops, things can get hidden by being Disposed without being removed from the draw lists.
			// Just remove them all since everything will get re-drawn anyways.
			labels.ForEach(label => label.Dispose());
			labels.Clear();

			bitmaps.ForEach(bitmapDisplay => bitmapDisplay.Dispose());
			bitmaps.Clear();

			arrows.ForEach(arrow => arrow.Dispose());
			arrows.Clear();


			// The overlays are destroyed only after all items, because each item's Dispose removes
			// its container from one of these overlays.
			if (textOverlay != null)
			{
				display.GetEngine().j().DestroyOverlay(textOverlay);
				textOverlay = null;
			}

			if (nodeTextOverlay != null)
			{
				display.GetEngine().j().DestroyOverlay(nodeTextOverlay);
				nodeTextOverlay = null;
			}

			if (dynamicTextOverlay != null)
			{
				display.GetEngine().j().DestroyOverlay(dynamicTextOverlay);
				dynamicTextOverlay = null;
			}

			if (indicatorOverlay != null)
			{
				display.GetEngine().j().DestroyOverlay(indicatorOverlay);
				indicatorOverlay = null;
			}

			if (directionalOverlay != null)
			{
				display.GetEngine().j().DestroyOverlay(directionalOverlay);
				directionalOverlay = null;
			}

			// The cache goes last, because the bitmap Dispose calls above release their textures
			// through TextureCache, which would create a new cache if this field were already
			// null.
			if (textureCache != null)
			{
				textureCache.Dispose();
				textureCache = null;
			}
		}
		
		private BitmapTextureCache textureCache;
        /// <summary>
        /// Created on first use by a bitmap and shared by every BitmapDisplay of this manager.
        /// </summary>
        private BitmapTextureCache TextureCache
        { 
        	get { 
        		if (textureCache == null)
        			textureCache = new BitmapTextureCache(display);
        		return textureCache; 
        	}
        }

		/// <summary>
		/// Base of all three item kinds: a BorderPanel container in pixel metrics that each Render
		/// places at the screen projection of CenterPosition, offset from the parent node.
		/// Subclasses supply the size, anchor, placement mode and hover materials.
		/// </summary>
		private abstract class OverlayDisplay : IDisposable
		{
			protected readonly SceneDisplay host;
			
			private readonly IOgreSceneNode ParentNode;
			private readonly IOgreOverlay mOverlay;
			private readonly IDrawingElement TieIn;
			private readonly IOgreOverlayElement mContainer;
			/// <summary>
			/// The container joins the overlay lazily on first Render, and Dispose removes it from
			/// the overlay only when this is set.
			/// </summary>
			private bool mAdded;
			/// <summary>
			/// The pixel rectangle from the latest Render, used by ContainsPoint and Overlaps until
			/// the next Render.
			/// </summary>
			private Rectangle lastRectangle;
			/// <summary>
			/// Holds material and border names joined together, so that repeated identical requests
			/// make no engine calls.
			/// </summary>
			private string mCurrentMaterials;
			private bool hovered;
			/// <summary>
			/// Only bitmaps set this, through CreateBitmap.
			/// </summary>
			private IDrawingElement selectedTarget;
			private bool disposed;

			protected abstract string DisplayType { get; }
			protected abstract bool UpdateMaterials();

			protected abstract double InternalWidth { get; }

			protected abstract double InternalHeight { get; }

			protected abstract Vector3 CenterPosition { get; }

			/// <summary>
			/// The padding is truncated to whole pixels: a scale of 1.0 gives 4, 1.5 gives 6 and
			/// 1.3 gives 5.
			/// </summary>
			protected static int Padding() => (int) (4.0 * OverlayScale.GetScale());

			protected IOgreSceneNode GetSceneNode() => ParentNode;

			protected IOgreOverlay OwnerOverlay() => this.mOverlay;

			protected IOgreOverlayElement GetElement() => this.mContainer;

			protected bool IsAttached() => this.mAdded;

			public OverlayDisplay(SceneDisplay display, IOgreSceneNode parentNode, IOgreOverlay overlay, IDrawingElement target)
			{
				this.host = display;
				this.mOverlay = overlay;
				this.ParentNode = parentNode;
				this.TieIn = target;
				// The name joins the parent node name, the display type and the shared counter, so
				// it is unique for each container.
				this.mContainer = this.host.GetEngine().j().CreateOverlayElement("BorderPanel", parentNode.Name + "::" + this.DisplayType + "::OverlayContainer" + ++SceneOverlayManager.overlayCounter);
				// This builds four equal values, such as "4 4 4 4" at scale 1.0, so every border
				// side gets the same padding.
				string str = OverlayDisplay.Padding().ToString();
				for (int i = 0; i < 3; i++)
				{
					str = str + " " + OverlayDisplay.Padding().ToString();
				}
				this.mContainer.SetParameter("border_size", str);
				// The four corners take one corner image from the top half of the texture,
				// mirrored horizontally and/or vertically. The edges and the center all sample the
				// band from v 0.8 to 0.9.
				this.mContainer.SetParameter("border_topleft_uv", "0 0 1 0.5");
				this.mContainer.SetParameter("border_topright_uv", "1 0 0 0.5");
				this.mContainer.SetParameter("border_bottomright_uv", "1 0.5 0 0");
				this.mContainer.SetParameter("border_bottomleft_uv", "0 0.5 1 0");
				this.mContainer.SetParameter("border_left_uv", "0 0.8 1 0.9");
				this.mContainer.SetParameter("border_right_uv", "0 0.8 1 0.9");
				this.mContainer.SetParameter("border_top_uv", "0 0.8 1 0.9");
				this.mContainer.SetParameter("border_bottom_uv", "0 0.8 1 0.9");
				this.mContainer.SetParameter("uv_coords", "0. 0.8 1 0.9");
				this.mContainer.MetricsMode = OverlayMetricsMode.Pixels;
			}
			
			/// <summary>
			/// Uses the same placement as Render, with the view's size as the pixel scale, and is
			/// empty when the anchor is off screen. It skips the collision check, so a label hidden
			/// by overlap still reports bounds.
			/// </summary>
			public RectangleF GetBounds(IViewHost view)
			{
				PlacementResult placement = this.ComputePlacement(view.Camera, (double)view.Width, (double)view.Height);
				if (placement.IsVisible)
				{
					return new RectangleF(placement.Position2, placement.Size);
				}
				return RectangleF.Empty;
			}
			
			/// <summary>
			/// Returns true only when the pair differs from the current one. This return value is
			/// the redraw signal that UpdateHover and HitTest pass up.
			/// </summary>
			protected bool SetMaterial(string material, string borderMaterial)
			{
				string combined = material + borderMaterial;
				if (this.mCurrentMaterials != combined)
				{
					this.mContainer.SetParameter("border_material", borderMaterial);
					this.mContainer.MaterialName = material;
					this.mCurrentMaterials = combined;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Above by default; BitmapDisplay uses Center and ArrowIndicator uses Auto.
			/// </summary>
			protected virtual PlacementMode Placement => PlacementMode.Above;

			/// <summary>
			/// Projects the anchor to viewport fractions, rejects it if it falls outside 0 to 1,
			/// and may move y using the parent's scene bounds. It then converts to pixels and
			/// builds a rectangle that includes padding on both sides.
			/// </summary>
			private PlacementResult ComputePlacement(IOgreCamera camera, double viewportWidth, double viewportHeight)
			{
				PlacementResult placement = new PlacementResult();
				placement.IsVisible = false;
				Vector3 centerPosition = CenterPosition;
				if (ParentNode != null)
				{
					// CenterPosition is an offset added to the parent node's world position.
					centerPosition += ParentNode._getDerivedPosition();
				}
				Vector2 screenPosition = CameraGeometry.WorldToViewport(camera, centerPosition);
				double x = screenPosition.x;
				double y = screenPosition.y;
				// Visibility depends on the anchor alone, so an item whose box reaches past the
				// screen edge is still placed.
				if (x >= 0.0 && x <= 1.0 && y >= 0.0 && y <= 1.0)
				{
					// The bounds adjustment only happens for nodes that have a parent scene node.
					if (ParentNode != null && ParentNode.ParentSceneNode != null)
					{
						if (Placement == PlacementMode.Above)
						{
							AxisAlignedBox bounds = CameraGeometry.ComputeSceneBounds(ParentNode);
							if (!bounds.IsNull && bounds.IsFinite)
							{
								foreach (var corner in bounds.GetAllCorners())
								{
									// y becomes the largest projected y among the corners of the
									// bounds, which moves the label to that edge of the object's
									// screen box.
									y = System.Math.Max(CameraGeometry.WorldToViewport(camera, corner).y, y);
								}
							}
						}
						else if (Placement == PlacementMode.Center)
						{
							AxisAlignedBox bounds = CameraGeometry.ComputeSceneBounds(ParentNode);
							if (!bounds.IsNull && bounds.IsFinite)
							{
								// Center mode uses the projected box center, and only when it is
								// larger than the anchor's y.
								y = System.Math.Max(CameraGeometry.WorldToViewport(camera, bounds.Center).y, y);
							}
						}
					}
					placement.IsVisible = true;
					// Fractions become pixels: x 0.5 on an 800-pixel viewport becomes 400.
					x *= viewportWidth;
					y *= viewportHeight;
					double width = this.InternalWidth + 2.0 * (double)OverlayDisplay.Padding();
					double height = this.InternalHeight + 2.0 * (double)OverlayDisplay.Padding();
					// This centers the item horizontally: an InternalWidth of 40 with padding 4
					// gives a width of 48, so x 400 becomes 376.
					x -= width / 2.0;
					// Above puts the top edge 4 pixels past the anchor; Center and Auto fall to
					// the else branch and center the item vertically on it.
					if (Placement == PlacementMode.Above)
					{
						y += 4.0;
					}
					else
					{
						y -= height / 2.0;
					}
					placement.Size = new SizeF((float)width, (float)height);
					placement.Position2 = new PointF((float)x, (float)y);
				}
				return placement;
			}

			/// <summary>
			/// Render calls this once; subclasses extend it to attach their inner child element as
			/// well.
			/// </summary>
			protected virtual void AddThingsToParents()
            {
                this.mOverlay.Add2D(this.mContainer);
            }

            /// <summary>
            /// Attaches the item on first use, computes placement, claims a slot in occupied when
            /// one is given, then sizes and shows or hides the container.
            /// </summary>
            public void Render(IOgreCamera camera, double scaleX, double scaleY, List<Rectangle> occupied)
            {
                if (!this.mAdded)
                {
                    this.AddThingsToParents();
                    this.mAdded = true;
                }

                PlacementResult placement = this.ComputePlacement(camera, scaleX, scaleY);

                // This is stored even when the item is not visible; its position and size then
                // default to zero, giving an empty rectangle that Contains never matches.
                this.lastRectangle = new Rectangle((int)placement.Position2.X, (int)placement.Position2.Y, (int)placement.Size.Width, (int)placement.Size.Height);
                bool flag = true;
                // Only labels pass an occupied list. The first rectangle to claim a spot wins, and
                // a loser is hidden without adding its own rectangle.
                if (placement.IsVisible && occupied != null)
                {
                    foreach (Rectangle rectangle in occupied)
                    {
                        if (rectangle.IntersectsWith(this.lastRectangle))
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (flag)
                    {
                        occupied.Add(this.lastRectangle);
                    }
                    else
                    {
                        placement.IsVisible = false;
                    }
                }

                if (!placement.IsVisible)
                {
                    this.mContainer.Hide();
                }
                else
                {
                    this.mContainer.SetDimensions((double)placement.Size.Width, (double)placement.Size.Height);

                    this.mContainer.SetPosition((double)placement.Position2.X, (double)placement.Position2.Y);

                    // OnUpdate has the final say after the slot is claimed, so a label hidden by
                    // Visible false still keeps its rectangle in occupied.
                    if (this.OnUpdate(camera, scaleX, scaleY))
                    {
                        this.mContainer.Show();
                    }
                    else
                    {
                        this.mContainer.Hide();
                    }
                }
            }
			
			protected virtual bool OnUpdate(IOgreCamera camera, double scaleX, double scaleY) => true;
			
			public bool ContainsPoint(int x, int y)
			{
				// Both the container's enabled state and the last rendered rectangle must agree
				// for a point to count as inside.
				return this.mContainer.IsEnabled && this.lastRectangle.Contains(x, y);
			}
			
			public bool Overlaps(Rectangle rectangle)
			{
				return this.lastRectangle.IntersectsWith(rectangle);
			}

			internal bool IsHovered() => this.hovered;

			/// <summary>
			/// Hover comes from the last rendered rectangle, and the return says whether the
			/// material changed.
			/// </summary>
			public bool UpdateHover(int x, int y)
			{
				this.hovered = this.ContainsPoint(x, y);
				return this.UpdateMaterials();
			}

			public IDrawingElement Target() => this.TieIn;

			public IDrawingElement GetSelectedTarget() => this.selectedTarget;

			public void SetSelectedTarget(IDrawingElement target)
			{
				this.selectedTarget = target;
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Every call after the first does nothing; the container is removed from the overlay
			/// only if it was attached, and it is always destroyed.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (this.disposed)
				{
					return;
				}
				if (disposing)
				{
					if (this.IsAttached())
					{
						this.mOverlay.Remove2D(this.mContainer);
					}
					this.host.GetEngine().j().DestroyOverlayElement(this.mContainer);
				}
				this.disposed = true;
			}

			protected enum PlacementMode
			{
				Auto,
				Above,
				Center,
			}

			/// <summary>
			/// A new value means not visible, with zero position and size, until ComputePlacement
			/// fills it in.
			/// </summary>
			private struct PlacementResult
			{
				public bool IsVisible;
				public PointF Position2;
				public SizeF Size;
			}
		}
		
		/// <summary>
		/// Shares one texture and one cloned material per bitmap among all displays that use it,
		/// and removes them when the last user releases them.
		/// </summary>
		private class BitmapTextureCache : IDisposable
		{
			private readonly SceneDisplay Project;
            /// <summary>
            /// keeps track how many objects requested a material clone of this bitmap
            /// </summary>
            private Dictionary<Bitmap, CacheEntry> mBitmaps = new Dictionary<Bitmap, CacheEntry>();
			public BitmapTextureCache(SceneDisplay display)
			{
				this.Project = display;
			}

            /// <summary>
            /// Each new entry takes two numbers: the first bitmap gets Texture::0 and Material::1,
            /// and the second gets Texture::2 and Material::3.
            /// </summary>
            private static int nameCounter = 0;
            public string GetMaterial(Bitmap bitmap)
            {
                CacheEntry entry = null;
                // The first request for a bitmap builds its texture and material; later requests
                // only raise the count.
                if (!this.mBitmaps.TryGetValue(bitmap, out entry))
                {
                    entry = new CacheEntry();
                    this.mBitmaps[bitmap] = entry;

                    string textureName = "StaticTextureDisplay::Texture::" + (nameCounter++).ToString();
                    entry.texture = this.Project.GetEngine().k().CreateTexture(textureName, 0, ImageAsset.FromBitmap(bitmap));

                    entry.materialName = "StaticTextureDisplay::Material::" + (nameCounter++).ToString();
                    // The material is a clone of the unlit untinted material with its texture
                    // swapped for this bitmap's.
                    this.Project.GetEngine().K().CreateClone(entry.materialName, MaterialNames.UnlitUntintedTextureMaterial);
                    this.Project.GetEngine().K().ModifyTexture(entry.materialName, textureName);
                }
                // Each GetMaterial call must be matched by one Release.
                entry.refCount++;
                return entry.materialName;
            }

            /// <summary>
            /// A bitmap that is not in the cache is ignored. For example, two displays sharing a
            /// bitmap bring the count to 2; the first Release leaves 1, and the second destroys the
            /// entry.
            /// </summary>
            public void Release(Bitmap bitmap)
            {
                CacheEntry entry;
                if (this.mBitmaps.TryGetValue(bitmap, out entry))
                {
                    entry.refCount--;
                    if (entry.refCount == 0)
                    {
                        this.DestroyEntry(entry);
                        this.mBitmaps.Remove(bitmap);
                    }
                }
            }

            private void DestroyEntry(CacheEntry entry)
            {
                // The material is removed before the texture it points to.
                this.Project.GetEngine().K().RemoveMaterial(entry.materialName);
                this.Project.GetEngine().k().RemoveTexture(entry.texture);
                entry.materialName = null;
                entry.texture = null;
            }

            /// <summary>
            /// Destroys every entry whatever its count, then drops the dictionary.
            /// </summary>
            public void Dispose()
            {
                if (this.mBitmaps != null)
                {
                    foreach (CacheEntry entry in this.mBitmaps.Values)
                    {
                        this.DestroyEntry(entry);
                    }
                    this.mBitmaps = null;
                }
            }

            private class CacheEntry
            {
                public object texture;
                public string materialName;
                public int refCount;
            }
        }
        
        /// <summary>
        /// A fixed-size image marker centered on its Position relative to the parent node.
        /// </summary>
        private class BitmapDisplay : OverlayDisplay, IPositioned
        {
            private readonly SceneOverlayManager owner;
            private Bitmap bitmap;
            private readonly double dblWidth;
            private readonly double dblHeight;
            private Vector3 v3Position = Vector3.ZERO;

            public BitmapDisplay(SceneDisplay display, SceneOverlayManager owner, IOgreSceneNode parentNode, IOgreOverlay overlay, IDrawingElement target, Bitmap bitmap) : base(display, parentNode, overlay, target)
            {
                this.owner = owner;
                this.bitmap = bitmap;
                // Size is set once from the pixel size times the current scale: 32 pixels at scale
                // 1.5 gives 48, and later scale changes do not resize it.
                this.dblWidth = (double)this.bitmap.Width * OverlayScale.GetScale();
                this.dblHeight = (double)this.bitmap.Height * OverlayScale.GetScale();
                // The whole image is used, instead of the band the base class selects.
                this.GetElement().SetParameter("uv_coords", "0 0 1 1");
                this.SetMaterial(this.owner.TextureCache.GetMaterial(this.bitmap), MaterialNames.DirectionalBackgroundMaterial);
            }

            protected override string DisplayType => "StaticTextureDisplay";

            /// <summary>
            /// Always reports a change, so every hover pass asks for a redraw.
            /// </summary>
            protected override bool UpdateMaterials() => true;

            protected override double InternalWidth => this.dblWidth;

            protected override double InternalHeight => this.dblHeight;

            protected override Vector3 CenterPosition => this.Position;
            protected override OverlayDisplay.PlacementMode Placement => OverlayDisplay.PlacementMode.Center;

            public Vector3 Position
            {
                get
                {
                    return this.v3Position;
                }
                set
                {
                    this.v3Position = value;
                }
            }

			/// <summary>
			/// The cache reference is released before the base destroys the container; clearing
			/// bitmap stops a second Dispose from releasing it again.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing && this.bitmap != null)
				{
					this.owner.TextureCache.Release(this.bitmap);
					this.bitmap = null;
				}
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// A process-wide scale. Padding and CharHeight read it on every call, while bitmaps read
		/// it once when they are built.
		/// </summary>
		public static class OverlayScale
		{
			private static double scale = 1.0;

			public static double GetScale() => scale;

			public static void SetScale(double value)
			{
				scale = value;
			}
		}
		
		/// <summary>
		/// A text label: a TextArea child inside the bordered container, sized from the text using
		/// the font's glyph advances.
		/// </summary>
		private class TextLabel : OverlayDisplay, IDisposable, ILabel
		{
			/// <summary>
			/// This field is separate from the base class's container; it holds the inner text
			/// element.
			/// </summary>
			private IOgreOverlayElement mContainer;
			private IOgreFont mFont;

			/// <summary>
			/// The mode given at creation, returned by this class's GetSceneNode.
			/// </summary>
			private readonly VisibilityMode Type;
			/// <summary>
			/// True once TextWidth has measured the current text; the Text setter clears it.
			/// </summary>
			private bool valueChanged;
			private bool heightComputed;
			private double width;
			private bool mDisposed;

			private static readonly string FONT = "LabelFont";
			private string labelText = string.Empty;
			/// <summary>
			/// Its own counter for text area names, separate from overlayCounter.
			/// </summary>
			private static int mCounter = 0;
			private Vector3 position = Vector3.ZERO;
			private bool selected;
			private bool show = true;

            private static double CharHeight() => 18.0 * OverlayScale.GetScale();

            /// <summary>
            /// Starts as one line at the scale in effect at construction; TextHeight replaces it.
            /// </summary>
            private double height = CharHeight();

            public TextLabel(SceneDisplay display, IOgreSceneNode parentNode, IOgreOverlay overlay, IDrawingElement target, VisibilityMode mode)
				: base(display, parentNode, overlay, target)
			{
				this.Type = mode;
				this.SetMaterial(MaterialNames.TextLabelMaterial, MaterialNames.TextLabelBorderMaterial);

				// The text sits inside the border panel at the padding offset, one pixel lower
				// vertically.
				this.mContainer = this.host.GetEngine().j().CreateOverlayElement("TextArea", parentNode.Name + "::OverlayText" + mCounter++);
				this.mContainer.SetDimensions(1.0, 1.0);
				this.mContainer.MetricsMode = OverlayMetricsMode.Pixels;
				this.mContainer.SetPosition((double)OverlayDisplay.Padding(), (double)(OverlayDisplay.Padding() + 1));
				this.mContainer.SetParameter("font_name", FONT);
				// The engine receives a truncated height: at scale 1.3 it gets "23", while
				// measurement uses 23.4.
				this.mContainer.SetParameter("char_height", ((int) CharHeight()).ToString());
				this.mContainer.Color = ColourValue.White;
			}

            /// <summary>
            /// This hides the base GetSceneNode, so code holding a TextLabel gets the mode; Layout
            /// and PickTarget rely on that.
            /// </summary>
            public new VisibilityMode GetSceneNode() => Type;

            private IOgreFont GetFont()
            {
                if (this.mFont == null)
                {
                    this.mFont = this.host.GetEngine().L().GetFont(FONT);
                }

                return this.mFont;
            }

            /// <summary>
            /// The text child is attached together with the container on first Render.
            /// </summary>
            protected override void AddThingsToParents()
            {
                base.AddThingsToParents();
                base.GetElement().AddChild(this.mContainer);
            }
            protected override string DisplayType => "TextDisplay";

            /// <summary>
            /// Returns the widest line's summed glyph advances times CharHeight, and caches it
            /// until Text changes. For "ab" NewLine "c" at scale 1, that is max(advance a + advance
            /// b, advance c) × 18.
            /// </summary>
            private double TextWidth()
            {
                if (!this.valueChanged)
                {
                    this.width = 0.0;
                    foreach (string text in this.labelText.Split(new string[]
                    {
                        Environment.NewLine
                    }, StringSplitOptions.None))
                    {
                        double num = 0.0;
                        foreach (char ch in text)
                        {
                            if (ch == ' ')
                            {
                                // A space is measured with the advance of glyph code 48, not with
                                // its own.
                                num += (double)this.GetFont().GetGlyphAdvance(48U);
                            }
                            else
                            {
                                num += (double)this.GetFont().GetGlyphAdvance((uint)ch);
                            }

                        }

                        this.width = System.Math.Max(this.width, num);
                    }
                    this.width *= CharHeight();

                    this.valueChanged = true;
                }

                return this.width;
            }

            /// <summary>
            /// One line, plus one more line per '\n': "a\nb\nc" gives 54 at scale 1.
            /// </summary>
            private double TextHeight()
            {
                if (!this.heightComputed)
                {
                    this.height = CharHeight();
                    this.height += CharHeight() * (double)this.labelText.Count(ch => ch == '\n');

                    this.heightComputed = true;
                }

                return this.height;
            }
            protected override Vector3 CenterPosition => this.Position;
            protected override double InternalWidth => this.TextWidth();
            protected override double InternalHeight => this.TextHeight();
            /// <summary>
            /// Chooses one of four material pairs from the selection flag and the real hover state.
            /// base.IsHovered is used because this class's IsHovered returns selection.
            /// </summary>
            protected override bool UpdateMaterials()
            {
                if (this.selected)
                {
                    if (base.IsHovered())
                    {
                        return this.SetMaterial(MaterialNames.TextLabelHighlightedSelectedMaterial, MaterialNames.TextLabelBorderHighlightedSelectedMaterial);
                    }

                    return this.SetMaterial(MaterialNames.TextLabelSelectedMaterial, MaterialNames.TextLabelBorderSelectedMaterial);
                }

                if (base.IsHovered())
                {
                    return this.SetMaterial(MaterialNames.TextLabelHighlightedMaterial, MaterialNames.TextLabelBorderHighlightedMaterial);
                }

                return this.SetMaterial(MaterialNames.TextLabelMaterial, MaterialNames.TextLabelBorderMaterial);
            }

            /// <summary>
            /// The text child is removed and destroyed before the base class removes and destroys
            /// its container.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (this.mDisposed)
                {
                    return;
                }

                if (disposing)
                {
                    if (base.IsAttached())
                    {
                        base.GetElement().RemoveChild(this.mContainer.Name);
                    }

                    this.host.GetEngine().j().DestroyOverlayElement(this.mContainer);
                }

                base.Dispose(disposing);
                this.mDisposed = true;
            }

            /// <summary>
            /// Only a different value updates the caption and clears both size caches, so the next
            /// Render resizes the label.
            /// </summary>
            public string Text
            {
                get
                {
                    return this.labelText;
                }
                set
                {
                    if (this.labelText != value)
                    {
                        this.labelText = value;
                        this.mContainer.Caption = this.labelText;
                        this.valueChanged = false;
                        this.heightComputed = false;
                    }
                }
            }

            public Vector3 Position
            {
                get
                {
                    return this.position;
                }
                set
                {
                    this.position = value;
                }
            }

            /// <summary>
            /// The material is applied at once, but its change flag is dropped, so no redraw is
            /// signalled.
            /// </summary>
            public void ShowAsSelected(bool isSelected)
            {
                this.selected = isSelected;
                this.UpdateMaterials();
            }

            /// <summary>
            /// Returns selection, not hover; DisplayComparer calls both this and the base version.
            /// </summary>
            public new bool IsHovered() => this.selected;

            /// <summary>
            /// Write-only; OnUpdate reads it.
            /// </summary>
            public bool Visible
            {
                set => this.show = value;
            }

            /// <summary>
            /// When false, each Render hides the container after placement.
            /// </summary>
            protected override bool OnUpdate(IOgreCamera camera, double scaleX, double scaleY)
			{
				if (!this.show)
					return false;

				return base.OnUpdate(camera, scaleX, scaleY);
			}
		}

		/// <summary>
		/// A small arrow panel centered at the midpoint of From and To, whose texture is rotated to
		/// follow the segment on screen. It is hidden when the diamonds' screen span is too short.
		/// </summary>
		private class ArrowIndicator : OverlayDisplay, ILineSegment
        {
            /// <summary>
            /// Counts panel names, which are built from the overlay name.
            /// </summary>
            private static int grp = 0;
            private static int materialCounter = 0;
            private IOgreOverlayElement panel;
            /// <summary>
            /// mCurrentMaterial is the base material name, and mCurrentMaterials is the name of
            /// this arrow's own clone of it.
            /// </summary>
            private string mCurrentMaterial;
            private string mCurrentMaterials;
            private Vector3 vecFrom = Vector3.ZERO;
            private Vector3 vecTo = Vector3.ZERO;
            private ElementKind eType = ElementKind.Member1;
            private Vector3 upDiamond = Vector3.ZERO;
            private Vector3 nextDiamond = Vector3.ZERO;
            private int nNumOnLine = 1;
            private const int INDICATOR_SIZE = 16;

            public ArrowIndicator(SceneDisplay display, IOgreSceneNode parentNode, IOgreOverlay mOverlay, IDrawingElement target) : base(display, parentNode, mOverlay, target)
            {
                // The panel is a fixed 16-pixel square, inset by the padding inside the container.
                this.panel = display.GetEngine().j().CreateOverlayElement("Panel", mOverlay.Name + "::Arrow::" + grp++);
                this.panel.SetDimensions((double)INDICATOR_SIZE, (double)INDICATOR_SIZE);
                this.panel.MetricsMode = OverlayMetricsMode.Pixels;
                this.panel.SetPosition((double)OverlayDisplay.Padding(), (double)OverlayDisplay.Padding());
                // The shared, uncloned material is used until SetParameters runs, so no rotation
                // is applied before then.
                this.panel.MaterialName = MaterialNames.DirectionalMaterial;
                this.SetMaterial(MaterialNames.DirectionalBackgroundMaterial, MaterialNames.DirectionalBackgroundMaterial);
            }

            protected override void AddThingsToParents()
            {
                base.AddThingsToParents();
                this.GetElement().AddChild(this.panel);
            }

            /// <summary>
            /// Gives each arrow its own clone named base plus "::" plus the counter, so that
            /// rotating one texture does not turn the others. The same base returns the existing
            /// clone, while a new base removes the old clone first.
            /// </summary>
            private string GetMaterialClone(string material)
            {
                if (this.mCurrentMaterial != material)
                {
                    this.mCurrentMaterial = material;
                    if (this.mCurrentMaterials != null)
                    {
                        this.host.GetEngine().K().RemoveMaterial(this.mCurrentMaterials);
                    }

                    this.mCurrentMaterials = material + "::" + materialCounter++;
                    this.host.GetEngine().K().CreateClone(this.mCurrentMaterials, material);
                }

                return this.mCurrentMaterials;
            }

            /// <summary>
            /// The panel's material is cleared before its clone is removed, and the panel leaves
            /// the container before the base destroys the container; the null panel guards a second
            /// call.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && this.panel != null)
                {
                    if (this.mCurrentMaterials != null)
                    {
                        this.panel.MaterialName = "";
                        this.host.GetEngine().K().RemoveMaterial(this.mCurrentMaterials);
                        this.mCurrentMaterials = null;
                    }

                    if (this.IsAttached())
                    {
                        this.GetElement().RemoveChild(this.panel.Name);
                    }

                    this.host.GetEngine().j().DestroyOverlayElement(this.panel);
                    this.panel = null;
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Makes the base overlay accessor public.
            /// </summary>
            public new IOgreOverlay OwnerOverlay() => base.OwnerOverlay();
            protected override string DisplayType => "DirectionalDisplay";

            /// <summary>
            /// Uses the real hover state from the base class, and borrows the text-label highlight
            /// materials while hovered.
            /// </summary>
            protected override bool UpdateMaterials()
            {
                if (this.IsHovered())
                {
                    return this.SetMaterial(MaterialNames.TextLabelHighlightedMaterial, MaterialNames.TextLabelBorderHighlightedMaterial);
                }
                else
                {
                    return this.SetMaterial(MaterialNames.DirectionalBackgroundMaterial, MaterialNames.DirectionalBackgroundMaterial);
                }
            }

            /// <summary>
            /// The full box is 16 plus twice the padding: 24 pixels at scale 1.
            /// </summary>
            protected override double InternalWidth => INDICATOR_SIZE;

            protected override double InternalHeight => INDICATOR_SIZE;

            protected override Vector3 CenterPosition => this.vecFrom + (this.vecTo - this.vecFrom) / 2.0;

            /// <summary>
            /// Auto falls into the centered branch of ComputePlacement, so the arrow sits on the
            /// midpoint vertically too.
            /// </summary>
            protected override OverlayDisplay.PlacementMode Placement => OverlayDisplay.PlacementMode.Auto;

            /// <summary>
            /// Rotates the vector by angle radians with the standard 2D rotation matrix.
            /// </summary>
            private Vector2 Rotate(Vector2 vector, float angle)
            {
                Vector2 rotated = new Vector2();
                rotated.x = System.Math.Cos((double)angle) * vector.x - System.Math.Sin((double)angle) * vector.y;
                rotated.y = System.Math.Sin((double)angle) * vector.x + System.Math.Cos((double)angle) * vector.y;
                return rotated;
            }

            /// <summary>
            /// Hides the arrow when the diamonds are too close on screen. Otherwise it turns the
            /// clone's texture to match the screen direction of the segment.
            /// </summary>
            protected override bool OnUpdate(IOgreCamera camera, double xScale, double yScale)
            {
                Vector2 upScreen = CameraGeometry.WorldToViewport(camera, this.upDiamond);
                Vector2 nextScreen = CameraGeometry.WorldToViewport(camera, this.nextDiamond);
                upScreen.x *= xScale;
                upScreen.y *= yScale;
                nextScreen.x *= xScale;
                nextScreen.y *= yScale;
                // The required span grows with NumOnLine: at 1 it is 32 pixels, and at 2 it is 48.
                if ((nextScreen - upScreen).Length < (double)(INDICATOR_SIZE * (this.nNumOnLine + 1)))
                {
                    return false;
                }

                Vector2 fromScreen = CameraGeometry.WorldToViewport(camera, this.vecFrom);
                Vector2 toScreen = CameraGeometry.WorldToViewport(camera, this.vecTo);
                fromScreen.x *= xScale;
                fromScreen.y *= yScale;
                toScreen.x *= xScale;
                toScreen.y *= yScale;
                Vector2 direction = toScreen - fromScreen;
                direction.Normalise();
                // After negation, the direction points from To back toward From.
                direction = -direction;

                // Crossing UNIT_X with a unit vector gives the sine of the angle between them; the
                // clamp keeps rounding from pushing Asin's input past ±1.
                double sine1 = Vector2.UNIT_X.CrossProduct(direction);

                double sine = System.Math.Asin(System.Math.Min(1.0, System.Math.Max(-1.0, sine1)));

                // Asin only covers -π/2 to π/2, so a direction with positive x uses π minus that.
                // From (0,0) to (10,0) gives direction (-1,0) and angle 0, while From right of To
                // gives π.
                if (Vector2.UNIT_X.DotProduct(direction) > 0.0)
                {
                    sine = System.Math.PI - sine;
                }

                // Nothing rotates until SetParameters has made a clone.
                if (this.mCurrentMaterials != null)
                {
                    this.host.GetEngine().K().ModifyTextureRotation(this.mCurrentMaterials, sine);
                }

                return base.OnUpdate(camera, xScale, yScale);
            }

            /// <summary>
            /// Stores the geometry and picks the directional or bidirectional material by kind; any
            /// other kind keeps the panel's current material.
            /// </summary>
            public void SetParameters(Vector3 vecFrom, Vector3 vecTo, ElementKind eType, Vector3 upDiamond, Vector3 nextDiamond, double width)
            {
                this.vecFrom = vecFrom;
                this.vecTo = vecTo;
                this.eType = eType;
                this.upDiamond = upDiamond;
                this.nextDiamond = nextDiamond;
                switch (this.eType)
                {
                    case ElementKind.Member1:
                        this.panel.MaterialName = this.GetMaterialClone(MaterialNames.DirectionalMaterial);
                        return;

                    case ElementKind.Member2:
                        this.panel.MaterialName = this.GetMaterialClone(MaterialNames.BidirectionalMaterial);
                        return;
                }
            }

            /// <summary>
            /// Read by OnUpdate to scale the minimum screen span.
            /// </summary>
            public int NumOnLine
            {
                get
                {
                    return this.nNumOnLine;
                }
                set
                {
                    this.nNumOnLine = value;
                }
            }

            /// <summary>
            /// Shows or hides only the inner arrow panel; Render still decides whether the
            /// container is shown.
            /// </summary>
            public bool Visible
            {
                set
                {
                    if (value)
                    {
                        this.panel.Show();
                    }
                    else
                    {
                        this.panel.Hide();
                    }
                }
            }
        }
        
        /// <summary>
        /// Orders labels for Layout's collision pass. Calls through TextLabel return selection, and
        /// calls through OverlayDisplay return hover. So selected labels come first, then hovered
        /// ones, then non-groups before groups, then labels by text.
        /// </summary>
        private sealed class DisplayComparer : IComparer<TextLabel>
		{
			public int Compare(TextLabel left, TextLabel right)
			{
				if (left.IsHovered() && !right.IsHovered())
				{
					return -1;
				}
				if (!left.IsHovered() && right.IsHovered())
				{
					return 1;
				}
				if (((OverlayDisplay) left).IsHovered() && !((OverlayDisplay) right).IsHovered())
				{
					return -1;
				}
				if (!((OverlayDisplay) left).IsHovered() && ((OverlayDisplay) right).IsHovered())
				{
					return 1;
				}
				if (left.Target() is global::App.Elements2.SceneGroup && !(right.Target() is global::App.Elements2.SceneGroup))
				{
					return 1;
				}
				if (!(left.Target() is global::App.Elements2.SceneGroup) && right.Target() is global::App.Elements2.SceneGroup)
				{
					return -1;
				}
				return left.Text.CompareTo(right.Text);
			}
        }
        
        /// <summary>
        /// Ties overlay visibility to a using block: its constructor lays out and shows, and its
        /// Dispose hides the same overlays.
        /// </summary>
        private class VisibilityScope : IDisposable
        {
            private SceneOverlayManager owner;
            private bool drawText;
            private bool drawTextSelection;
            private bool drawTextDynamic;
            private bool drawIndicators;
            private bool drawDirectional;

            public VisibilityScope(SceneOverlayManager owner, bool drawText, bool drawTextSelection, bool drawTextDynamic, bool drawIndicators, bool drawDirectional, IOgreCamera camera, double scaleX, double scaleY)
			{
				this.drawText = drawText;
				this.drawTextSelection = drawTextSelection;
				this.drawTextDynamic = drawTextDynamic;
				this.drawIndicators = drawIndicators;
				this.drawDirectional = drawDirectional;
				this.owner = owner;
				// Layout is skipped when every flag is false, and then ShowOverlays shows nothing.
				if (this.drawText || this.drawTextSelection || this.drawDirectional || this.drawTextDynamic || this.drawIndicators)
				{
					// Labels are laid out when any text flag is set. Arrows follow
					// drawDirectional, and bitmaps are laid out whenever Layout runs.
					this.owner.Layout(camera, scaleX, scaleY, this.drawText || this.drawTextSelection || this.drawTextDynamic, this.drawDirectional, this.drawText, this.drawTextSelection, this.drawTextDynamic, true);
				}
				this.owner.ShowOverlays(this.drawText, this.drawTextSelection, this.drawTextDynamic, this.drawIndicators, this.drawDirectional);
			}

			public void Dispose()
			{
				// Hides exactly the overlays the constructor showed, using the stored flags.
				this.owner.HideOverlays(this.drawText, this.drawTextSelection, this.drawTextDynamic, this.drawIndicators, this.drawDirectional);
			}
		}
	}
}
