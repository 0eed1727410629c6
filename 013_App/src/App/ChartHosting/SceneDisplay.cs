using AgentModel;
using AgentPopulations;
using App.Drawing;
using App.Elements2;
using App.Experimentation;
using App.Expressions;
using App.ModelHelper;
using AutoCompleteUi;
using Displays;
using App.Facility;
using PolylineObject = App.Elements2.PolylineObject;

namespace App.ChartHosting
{
	/// <summary>
	/// Each instance of this class represents a separate scene. Display model objects are created through this
	/// class rather than directly in the underlying Ogre Engine.
	/// </summary>
	internal sealed class SceneDisplay : IModelScene, System.IDisposable
	{
		private readonly int instanceId;

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetInstanceId()
		{
			return instanceId;
		}

		private static int nextInstanceId = 1;

		private static bool legacyRenderer;
		private readonly bool cameraRelative;
		private readonly ChartHostFactory environment;
		private readonly BillboardManager handleBillboards;
		private readonly DirectionalArrowSet lineArrows;
		private readonly AlternateArrowSet areaArrows;
		private readonly NodeBillboardSet nodeBillboards;
		private readonly RegulatorBillboardSet regulatorBillboards;
		private readonly OverlayManager overlayManager;
		private readonly ViewportManager viewportManager;
		private readonly ShadowController shadowController;
		private readonly ViewportSceneBinding sceneBinding;
		private readonly HostKind hostKind;
		private IMouseTarget capturedTarget;
		private IMouseTarget mouseOverTarget;
		private readonly MaterialFactory materialFactory;

		/// <summary>
		/// This constructor sets up the scene with default options.
		/// </summary>
		/// <param name="engine">The render engine that hosts the scene.</param>
		public SceneDisplay(RenderEngine engine): this(engine, null, true, HostKind.Default, false)
		{
		}

		private System.Collections.Generic.Dictionary<string, ISceneObject> objectsByName = new System.Collections.Generic.Dictionary<string, ISceneObject>();

		internal readonly System.Collections.Generic.Dictionary<System.Guid, MaterialBuilder> resourcesById = new System.Collections.Generic.Dictionary<System.Guid, MaterialBuilder>();

		public readonly System.Collections.Generic.Dictionary<string, object> userData = new System.Collections.Generic.Dictionary<string, object>();

		/// <summary>
		/// Provides a list of viewports for functions called internally.
		/// </summary>
		private System.Collections.Generic.List<OgreBindingInterfaces.IOgreViewport> viewports = new System.Collections.Generic.List<OgreBindingInterfaces.IOgreViewport>();

		/// <summary>
		/// This constructor exposes all the options. There should be one of these for each scene.
		/// </summary>
		/// <param name="engine">The render engine that hosts the scene.</param>
		/// <param name="environment">The environment for the scene.</param>
		/// <param name="isThumbnail">Whether or not this is used for creating a thumbnail.</param>
		/// <param name="hostKind">The kind of host the scene is created for.</param>
		/// <param name="cameraRelative">Whether camera relative rendering is used.</param>
		public SceneDisplay(RenderEngine engine, ChartHostFactory environment, bool isThumbnail, HostKind hostKind, bool cameraRelative)
		{
			if(engine == null)
			{
				throw new System.ArgumentException();
			}

			// Ids are handed out from a static counter starting at 1. The increment is not atomic,
			// so scenes must be created on one thread for the ids to stay unique.
			this.instanceId = SceneDisplay.nextInstanceId++;
			this.engine = engine;
			this.environment = environment;
			this.hostKind = hostKind;
			this.cameraRelative = cameraRelative;

			this.materialFactory = new MaterialFactory(this);

			OgreBindingInterfaces.IOgreRoot ackRoot = this.engine.EnsureRoot();

			// When the engine returns no root, no scene manager or helper manager is created. Most
			// members, Dispose included, then throw on null.
			if (ackRoot != null)
			{
				OgreBindingInterfaces.OgreSceneManagerType ackSceneType = OgreBindingInterfaces.OgreSceneManagerType.Octree;

				// The legacy renderer flag is static and read only here. Changing it affects only
				// scenes created afterwards.
				if (SceneDisplay.IsLegacyRenderer())
				{
					ackSceneType = OgreBindingInterfaces.OgreSceneManagerType.PlaneOctreeSceneManager;
				}

				this.sceneManager = ackRoot.CreateSceneManager(ackSceneType);

				int maxWorldBoxSize = this.engine.GetRenderBudget();

				if (this.IsCameraRelative())
				{
					// Camera-relative rendering is used for large worlds, so the world box is kept
					// at least 85000000 even when the render budget is smaller.
					maxWorldBoxSize = System.Math.Max(85000000, maxWorldBoxSize);
				}

				this.sceneManager.SetMaximumWorldBoxSize(maxWorldBoxSize);

				if (this.IsCameraRelative())
				{
					this.sceneManager.SetCameraRelativeRendering(true);
				}

				// These helpers all receive this scene, partly built, and are created only after
				// the scene manager exists, which they may need.
				this.handleBillboards = new BillboardManager(this);
				this.lineArrows = new DirectionalArrowSet(this);
				this.areaArrows = new AlternateArrowSet(this);
				this.nodeBillboards = new NodeBillboardSet(this);
				this.regulatorBillboards = new RegulatorBillboardSet(this);
				this.overlayManager = new OverlayManager(this);
				this.viewportManager = new ViewportManager(this);
				this.shadowController = new ShadowController(this);
				this.sceneBinding = new ViewportSceneBinding(this);
				this.pointHitTester = new PointHitTester(this);
				this.overlayLayer = new OverlayLayer(this);
				this.labelRegistry = new GeometryCache(this);
				this.shapeRegistry = new ShapeRegistry(this);
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static bool IsLegacyRenderer()
		{
			return legacyRenderer;
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static void SetLegacyRenderer(bool value)
		{
			legacyRenderer = value;
		}

		/// <summary>
		/// True if the scene uses camera relative rendering.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool IsCameraRelative()
		{
			return cameraRelative;
		}

		/// <summary>
		/// Gets the environment provided when creating the scene.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public ChartHostFactory GetOwner()
		{
			return environment;
		}

		/// <summary>
		/// Gets the kind of host provided when creating the scene.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public HostKind GetCreationOptions()
		{
			return hostKind;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string GetEnvironmentMapName()
		{
			return environmentMapName;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal BillboardManager GetHandleHitTester()
		{
			return handleBillboards;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal DirectionalArrowSet GetLineHitTester()
		{
			return lineArrows;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal AlternateArrowSet GetAreaHitTester()
		{
			return areaArrows;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal NodeBillboardSet GetNodeHitTester()
		{
			return nodeBillboards;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal RegulatorBillboardSet GetNodeRegulatorHitTester()
		{
			return regulatorBillboards;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal OverlayManager GetOverlayManager()
		{
			return overlayManager;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ShadowController GetTerrainManager()
		{
			return shadowController;
		}

		private int batchDepth;

		/// <summary>
		/// For internal use only. Gets the count of nested begin and end calls.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public int GetBatchDepth()
		{
			return batchDepth;
		}

		/// <summary>
		/// Increments the nesting count and raises the depth changed handlers.
		/// </summary>
		public void IncrementBatchDepth()
		{
			// The count is not checked against zero, so unbalanced decrements make it negative.
			// Handlers run on every change, including nested ones.
			batchDepth++;

			if (this.depthChanged != null)
			{
				this.depthChanged.Invoke(this);
			}
		}

		/// <summary>
		/// Decrements the nesting count and raises the depth changed handlers.
		/// </summary>
		public void DecrementBatchDepth()
		{
			batchDepth--;

			if (this.depthChanged != null)
			{
				this.depthChanged.Invoke(this);
			}
		}

		/// <summary>
		/// Called after the nesting count changes.
		/// </summary>
		private System.Action<SceneDisplay> depthChanged;

		[System.Runtime.CompilerServices.SpecialName]
		public void AddDepthChangedHandler(System.Action<SceneDisplay> value)
		{
			// Lock-free add: the combined delegate is retried with CompareExchange until no other
			// thread replaced the field in between. Handlers can therefore be added and removed
			// concurrently without losing updates.
			System.Action<SceneDisplay> originalValue = this.depthChanged;

			for (;;)
			{
				System.Action<SceneDisplay> comparisonValue = originalValue;

				System.Action<SceneDisplay> newValue = (System.Action<SceneDisplay>)System.Delegate.Combine(comparisonValue, value);

				originalValue = System.Threading.Interlocked.CompareExchange(ref this.depthChanged, newValue, comparisonValue);

				if (originalValue == comparisonValue)
				{
					break;
				}
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void RemoveDepthChangedHandler(System.Action<SceneDisplay> value)
		{
			System.Action<SceneDisplay> originalValue = this.depthChanged;

			for (;;)
			{
				System.Action<SceneDisplay> comparisonValue = originalValue;

				System.Action<SceneDisplay> newValue = (System.Action<SceneDisplay>)System.Delegate.Remove(comparisonValue, value);

				originalValue = System.Threading.Interlocked.CompareExchange(ref this.depthChanged, newValue, comparisonValue);

				if (originalValue == comparisonValue)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Called from <see cref="RaiseFrame" />.
		/// </summary>
		private System.Action<SceneDisplay> frameHandlers;

		[System.Runtime.CompilerServices.SpecialName]
		public void AddFrameHandler(System.Action<SceneDisplay> value)
		{
			System.Action<SceneDisplay> originalValue = this.frameHandlers;

			for (;;)
			{
				System.Action<SceneDisplay> comparisonValue = originalValue;

				System.Action<SceneDisplay> newValue = (System.Action<SceneDisplay>)System.Delegate.Combine(comparisonValue, value);

				originalValue = System.Threading.Interlocked.CompareExchange(ref this.frameHandlers, newValue, comparisonValue);

				if (originalValue == comparisonValue)
				{
					break;
				}
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void RemoveFrameHandler(System.Action<SceneDisplay> value)
		{
			System.Action<SceneDisplay> originalValue = this.frameHandlers;

			for (;;)
			{
				System.Action<SceneDisplay> comparisonValue = originalValue;

				System.Action<SceneDisplay> newValue = (System.Action<SceneDisplay>)System.Delegate.Remove(comparisonValue, value);

				originalValue = System.Threading.Interlocked.CompareExchange(ref this.frameHandlers, newValue, comparisonValue);

				if (originalValue == comparisonValue)
				{
					break;
				}
			}
		}

		/// <summary>
		/// For internal use only. Raises the frame handlers.
		/// </summary>
		internal void RaiseFrame()
		{
			// The field is read twice. A concurrent removal between the check and the call can
			// make it null.
			if (this.frameHandlers != null)
			{
				this.frameHandlers.Invoke(this);
			}
		}

		/// <summary>
		/// For internal use only. Handles mouse down events.
		/// </summary>
		public bool DispatchMouseDown(AldaLix.Ray r, OgreBindingInterfaces.IOgreViewport v)
		{
			return this.DispatchToTarget(r, v, this.CaptureMouseTarget);
		}

		/// <summary>
		/// For internal use only. Handles mouse up events.
		/// </summary>
		public bool ReleaseMouse(AldaLix.Ray r)
		{
			// Mouse up goes only to the target captured on mouse down, even when the cursor has
			// since moved off it. The capture is cleared afterwards. This method always returns
			// false.
			if (capturedTarget != null)
			{
				capturedTarget.OnMouseUp(r);
				capturedTarget = null;
			}

			return false;
		}

		/// <summary>
		/// For internal use only. Handles cursor move events.
		/// </summary>
		/// <param name="r"></param>
		/// <param name="v"></param>
		public void DispatchMouseOver(AldaLix.Ray r, OgreBindingInterfaces.IOgreViewport v)
		{
			bool overTarget = this.DispatchToTarget(r, v, (target, localRay) =>
			{
				// On moving to a different target, the previous one gets its leave event first,
				// with the world ray, before the new target gets the over event with the local
				// ray.
				if (mouseOverTarget != target && mouseOverTarget != null)
				{
					mouseOverTarget.OnMouseLeave(r);
					mouseOverTarget = null;
				}

				mouseOverTarget = target;
				target.OnMouseOver(localRay);

				return true;
			});

			// The leave event is raised here because nothing under the cursor intersected the ray.
			if (!overTarget) // If we didn't move over any item, then raise an indication that the mouse left the previous one.
			{
				if (mouseOverTarget != null)
				{
					mouseOverTarget.OnMouseLeave(r);
					mouseOverTarget = null;
				}
			}
		}

		private bool DispatchToTarget(AldaLix.Ray r, OgreBindingInterfaces.IOgreViewport v, MouseDownHandler b)
		{
			// Only objects queried with Flag32 take part in mouse dispatch. The first query result
			// that maps to a registered object and that the ray really intersects is dispatched;
			// later ones are not.
			using (OgreBindingInterfaces.IOgreRaySceneQuery q = this.GetSceneManager().CreateRayQuery(r, (uint)ObjectFlags.Flag32, true))
			{
				foreach (OgreBindingInterfaces.OgreSceneQueryResult qr in q.Execute())
				{
					ISceneObject sceneObject = null;

					if (objectsByName.TryGetValue(qr.MoveableName, out sceneObject))
					{
						AldaLix.Ray rLocal = r;

						// The ray is moved into the parent node's local frame by inverting its
						// derived position, orientation and scale, as in PickScene.
						if (sceneObject.ParentSceneNode != this.GetSceneManager().RootSceneNode)
						{
							OgreBindingInterfaces.IOgreSceneNode ackSceneNode = sceneObject.ParentSceneNode;

							rLocal = CameraGeometry.ToLocalRay(r, ackSceneNode._getDerivedPosition(), ackSceneNode._getDerivedOrientation(), ackSceneNode._getDerivedScale());
						}

						if (sceneObject.IntersectedBy(rLocal, v).IsHit)
						{
							// This assumes every registered object hit with Flag32 implements
							// IMouseTarget. Otherwise target is null and the handler dereferences
							// it.
							IMouseTarget target = (sceneObject as IMouseTarget);

							return b(target, rLocal);
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Performs a ray scene query and returns the first displayable hit by the ray.
		/// </summary>
		public DisplayPlacement HitTest(RayHit hit)
		{
			return this.PickScene(hit, null);
		}

		/// <summary>
		/// Performs a ray scene query and returns the first displayable hit by the ray. Labels, vertex handles and
		/// nodes are checked before the other items of the scene.
		/// </summary>
		public DisplayPlacement PickScene(RayHit hit, OgreBindingInterfaces.IOgreViewport v)
		{
			AldaLix.Ray r = hit.Ray;
			IViewHost f = hit.View as IViewHost;

			// A view host that is not set up yields no hit rather than querying with an incomplete
			// camera.
			if (f != null && !f.IsSetupCorrectly)
			{
				return DisplayPlacement.None;
			}

			if (f != null)
			{
				if (!hit.NodesOnly)
				{
					if (f.Labels || f.NodeLabels)
					{
						// Projects the ray origin into normalised device coordinates, which run
						// from -1 to 1, and then into pixels. The y axis is flipped so that 0 is
						// the top. For example, x = 0 on an 800-pixel-wide viewport gives d1 =
						// 400.
						AldaLix.Vector3 projected = f.Camera.ProjectionMatrix * (f.Camera.ViewMatrix * r.Origin);
						double d1 = (projected.x + 1.0) / 2.0;
						double d2 = 1.0 - (projected.y + 1.0) / 2.0;
						d1 *= f.ViewportWidth;
						d2 *= f.ViewportHeight;
						AldaLix.Vector3 vi = AldaLix.Vector3.ZERO;

						// Labels are tested before node labels and before all geometry, so a label
						// drawn over a shape is picked first.
						if (f.Labels)
						{
							IDrawingElement label = this.GetLabelLayer().PickTarget((int)d1, (int)d2, r, VisibilityMode.Hidden, out vi);

							if (label != null)
							{
								return new DisplayPlacement(label, vi);
							}
						}

						if (f.NodeLabels)
						{
							IDrawingElement label = this.GetLabelLayer().PickTarget((int)d1, (int)d2, r, VisibilityMode.Visible, out vi);

							if (label != null)
							{
								return new DisplayPlacement(label, vi);
							}
						}
					}
				}
			}

			if (f != null)
			{
				if (!hit.NodesOnly)
				{
					// Vertex handles come next and take precedence over any scene geometry hit by
					// the ray.
					PlacedReference handleHit = this.handleBillboards.PickDisplayable(r, f.Camera, f.ViewportWidth, f.ViewportHeight);

					if (handleHit.Handle != null)
					{
						return new DisplayPlacement(handleHit.Handle, handleHit.Offset);
					}
				}
			}

			// v overrides the view's viewport. When both v and f are null this dereferences null,
			// so HitTest (which passes null for v) requires hit.View to be an IViewHost.
			OgreBindingInterfaces.IOgreViewport ackViewport = v ?? f.Viewport;

			using (OgreBindingInterfaces.IOgreRaySceneQuery q = this.GetSceneManager().CreateRayQuery(r,
				  (uint)(ObjectFlags.Flag1 | ObjectFlags.Flag4 | ObjectFlags.Flag16), true))
			{
				System.Collections.Generic.IEnumerable<OgreBindingInterfaces.OgreSceneQueryResult> qrl = q.Execute();

				// Before the second pass (i == 1), node and regulator billboards are tested in
				// screen space. A node hit returns at once and skips the remaining scene query
				// passes. This check needs a view host, so it is skipped when f is null.
				for (int i = 0; i < 3; i++)
				{
					// Regulator billboards are tried only when no plain node billboard was hit.
					// When both overlap, the node wins.
					if (i == 1 && f != null)
					{
						PlacedReference nodeHit = this.nodeBillboards.PickDisplayable(r, f.Camera, f.ViewportWidth, f.ViewportHeight);

						if (nodeHit.Handle == null)
						{
							nodeHit = this.regulatorBillboards.PickDisplayable(r, f.Camera, f.ViewportWidth, f.ViewportHeight);
						}

						if (nodeHit.Handle != null)
						{
							// When Nodes is off for this view, a billboard hit is ignored and the
							// pass falls through to the query results below.
							if (f.Nodes)
							{
								IDrawingElement element = nodeHit.Handle;

								// The cast assumes that both billboard sets hand back
								// NodePointDisplayable handles. Another handle type here would
								// make ackHandle null and throw on the next line.
								var ackHandle = nodeHit.Handle as NodePointDisplayable;

								if (ackHandle.ParentSceneNode != null)
								{
									// The walk goes all the way to the root, so the outermost
									// registered drawing element among the ancestors is returned,
									// not the nearest one.
									for (OgreBindingInterfaces.IOgreSceneNode p = ackHandle.ParentSceneNode; p != null; p = p.ParentSceneNode)
									{
										ISceneObject sceneObject = null;

										if (objectsByName.TryGetValue(p.Name, out sceneObject))
										{
											if (sceneObject is IDrawingElement)
											{
												element = sceneObject as IDrawingElement;
											}
										}
									}
								}

								return new DisplayPlacement(element, nodeHit.Offset);
							}
						}
					}

					double closestDistance = double.MaxValue;
					DisplayPlacement closest = DisplayPlacement.None;
					// The visited set is rebuilt for each pass. It only stops the same object from
					// being tested twice within one pass, when several moveables or nodes resolve
					// to it.
					System.Collections.Generic.HashSet<ISceneObject> visited = new System.Collections.Generic.HashSet<ISceneObject>();

					foreach (OgreBindingInterfaces.OgreSceneQueryResult qr in qrl)
					{
						if (qr.MoveableName != null)
						{
							uint visibilityFlags = qr.VisibilityFlags;

							if (f == null || f.IsVisible(visibilityFlags))
							{
								// Three passes over the same query results, in order. Pass 0 takes
								// only results whose query flags equal Flag16 exactly. Pass 1
								// takes results with the Flag64 bit set, and these are taken even
								// when NodesOnly is true. Pass 2 takes every result unless
								// NodesOnly is set. The first pass that yields a displayable wins,
								// so a Flag16 hit beats a nearer hit of another kind.
								if (i == 0 && qr.QueryFlags == (uint)ObjectFlags.Flag16 && !hit.NodesOnly || (i == 1 && (qr.QueryFlags & (uint)ObjectFlags.Flag64) == (uint)ObjectFlags.Flag64 || (i == 2 && !hit.NodesOnly)))
								{
									ISceneObject candidate = null;

									// Resolution falls back from the moveable name to its scene
									// node name and then to the grandparent node name. Deeper
									// nesting is not resolved and the result is skipped.
									if (!objectsByName.TryGetValue(qr.MoveableName, out candidate))
									{
										OgreBindingInterfaces.IOgreSceneNode ackSceneNode = qr.ParentSceneNode;

										if (ackSceneNode != null && !objectsByName.TryGetValue(ackSceneNode.Name, out candidate))
										{
											OgreBindingInterfaces.IOgreSceneNode ackParentSceneNode = ackSceneNode.ParentSceneNode;

											if (ackParentSceneNode != null)
											{
												objectsByName.TryGetValue(ackParentSceneNode.Name, out candidate);
											}
										}
									}

									if (candidate != null && !visited.Contains(candidate))
									{
										visited.Add(candidate);

										AldaLix.Ray rd = r;

										// The ray is taken into the parent's local space,
										// including scale, because IntersectedBy works in local
										// coordinates. The hit point it returns is local too.
										if (candidate.ParentSceneNode != this.GetSceneManager().RootSceneNode)
										{
											OgreBindingInterfaces.IOgreSceneNode parentNode = candidate.ParentSceneNode;

											rd = CameraGeometry.ToLocalRay(r, parentNode._getDerivedPosition(), parentNode._getDerivedOrientation(), parentNode._getDerivedScale());
										}

										HitResult result = candidate.IntersectedBy(rd, ackViewport);

										if (result.IsHit)
										{
											AldaLix.Vector3 hitPoint = result.HitPoint;
											IDrawingElement nearest = null;

											// IsSameNode is used here while the check above
											// compares references. For a nested candidate the
											// local hit point is taken back to world space before
											// distances are compared, so hits from differently
											// transformed objects are measured on one scale.
											if (!candidate.ParentSceneNode.IsSameNode(this.GetSceneManager().RootSceneNode))
											{
												OgreBindingInterfaces.IOgreSceneNode p = candidate.ParentSceneNode;

												AldaLix.Matrix4 transform = new AldaLix.Matrix4();
												transform.MakeTransform(p._getDerivedPosition(), p._getDerivedScale(), p._getDerivedOrientation());

												hitPoint = transform * hitPoint;

												double d2 = (r.Origin - hitPoint).Length;

												if (d2 < closestDistance)
												{
													nearest = candidate as IDrawingElement;
													closest = new DisplayPlacement(candidate as IDrawingElement, result.HitDisplayables, hitPoint, result.HitChildIndex);

													IDrawingElement innerElement = candidate as IDrawingElement;

													System.Collections.Generic.List<IDrawingElement> path = new System.Collections.Generic.List<IDrawingElement>();

													if (result.HitDisplayables != null)
													{
														path.AddRange(result.HitDisplayables);
													}

													// Walks up the ancestors. Each registered drawing
													// element replaces the result, and the inner element
													// is put in front of the path. The final placement
													// names the outermost container, and its path lists
													// the inner elements ordered from outermost to
													// innermost, followed by the original hit
													// displayables.
													for (; p != null; p = p.ParentSceneNode)
													{
														ISceneObject container = null;

														if (objectsByName.TryGetValue(p.Name, out container))
														{
															if (container is IDrawingElement)
															{
																if ((object)container != innerElement)
																{
																	path.Insert(0, innerElement);
																}

																nearest = container as IDrawingElement;
																closest = new DisplayPlacement(container as IDrawingElement, path, hitPoint, result.HitChildIndex);

																innerElement = container as IDrawingElement;
															}
														}
													}

													closestDistance = d2;
												}
											}

											// d3 is measured from the world hit point for nested
											// candidates and from the raw hit point for root-level
											// ones. A nested candidate that just set
											// closestDistance has d3 equal to it, so it replaces
											// the container placement only if it wins the
											// tie-break below.
											double d3 = (r.Origin - hitPoint).Length;

											// On equal distances a line-vertices displayable beats
											// one that is not, according to ComparePriority. The
											// nearest check stops the container result just
											// recorded from being overwritten by its own inner
											// candidate.
											if (d3 < closestDistance || (d3 == closestDistance && (closest.Displayable == null || closest.Displayable != nearest) && ComparePriority((IDrawingElement)candidate, closest.Displayable) > 0))
											{
												closest = new DisplayPlacement((IDrawingElement)candidate, result.HitDisplayables, hitPoint, result.HitChildIndex);
												closestDistance = d3;
											}
										}
									}
								}
							}
						}
					}

					if (closest.Displayable != null)
					{
						return closest;
					}
				}
			}

			return DisplayPlacement.None;
		}

		/// <summary>
		/// Prefers line vertices over other displayables when two hits are at the same distance.
		/// </summary>
		private static int ComparePriority(IDrawingElement newDisplayable, IDrawingElement currentDisplayable)
		{
			// Returns 1 when only the new displayable is line vertices, -1 when only the current
			// one is, and 0 otherwise. This includes a null current displayable.
			if (newDisplayable is ILineVertices)
			{
				if (!(currentDisplayable is ILineVertices))
				{
					return 1;
				}
			}

			if (!(newDisplayable is ILineVertices))
			{
				if (currentDisplayable is ILineVertices)
				{
					return -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// For internal use only. Does the work and conversion for a region query. This function will add all the
		/// pertinent displayables to <paramref name="l" />, applying the provided predicate in the process.
		/// </summary>
		private void CollectRegionResults
		(
			OgreBindingInterfaces.IOgreRegionSceneQuery q,
			System.Collections.Generic.List<DisplayWrapper> l,
			System.Predicate<ISceneObject> p,
			IViewHost f
		)
		{
			foreach (OgreBindingInterfaces.OgreSceneQueryResult qr in q.Execute())
			{
				if (qr.MoveableName != null)
				{
					uint visibilityFlags = qr.VisibilityFlags;

					if (f == null || f.IsVisible(visibilityFlags))
					{
						ISceneObject sceneObject = null;

						if (!objectsByName.TryGetValue(qr.MoveableName, out sceneObject))
						{
							OgreBindingInterfaces.IOgreSceneNode ci = qr.ParentSceneNode;

							if (ci != null && !objectsByName.TryGetValue(ci.Name, out sceneObject))
							{
								OgreBindingInterfaces.IOgreSceneNode csn = ci.ParentSceneNode;

								if (csn != null)
								{
									objectsByName.TryGetValue(csn.Name, out sceneObject);
								}
							}
						}

						// A hit becomes a candidate only when it is a drawing element that passes
						// the predicate. Ancestors that are IDisplayTransform and pass the
						// predicate replace it, so the outermost passing group is reported. A
						// failing inner hit can still be reported through a passing container.
						if (sceneObject is IDrawingElement)
						{
							IDrawingElement d = null;

							if (p == null || p(sceneObject))
							{
								d = sceneObject as IDrawingElement; // Store our hit, if we pass the filtration process.
							}

							// Find the greater container displayable.
							if (!sceneObject.ParentSceneNode.IsSameNode(this.GetSceneManager().RootSceneNode))
							{
								for (OgreBindingInterfaces.IOgreSceneNode p1 = sceneObject.ParentSceneNode; p1 != null; p1 = p1.ParentSceneNode)
								{
									ISceneObject container = null;

									if (objectsByName.TryGetValue(p1.Name, out container))
									{
										if (container is IDisplayTransform)
										{
											if (p == null || p(container))
											{
												d = container as IDisplayTransform;
											}
										}
									}
								}
							}

							if (d != null)
							{
								// Nothing is deduplicated here. Several moveables inside one group
								// add the same container more than once.
								l.Add(new DisplayWrapper(d));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs an AABB region scene query and returns graphics objects that are contained by the
		/// AABB.
		/// </summary>
		public DisplayWrapper[] RegionHitTest(BoundsWrapper bounds)
		{
			System.Collections.Generic.List<DisplayWrapper> l = new System.Collections.Generic.List<DisplayWrapper>();

			using (OgreBindingInterfaces.IOgreRegionSceneQuery q = this.GetSceneManager().CreateAABBQuery(bounds.Box, (uint)(ObjectFlags.Flag1 | ObjectFlags.Flag4)))
			{
				this.CollectRegionResults(q, l, null, null);
			}

			return l.ToArray();
		}

		/// <summary>
		/// Contains the result of intersecting a scene object with a ray.
		/// </summary>
		public struct HitResult
		{
			public readonly bool IsHit;
			public readonly System.Collections.Generic.IList<IDrawingElement> HitDisplayables;
			public readonly int HitChildIndex;
			public readonly AldaLix.Vector3 HitPoint;

			/// <summary>
			/// Only NoHit uses this constructor. It gives no path, child index -1 and a zero point.
			/// </summary>
			private HitResult(bool indicatesIntersection) : this(null, -1, AldaLix.Vector3.ZERO)
			{
				this.IsHit = indicatesIntersection;
			}

			public HitResult(AldaLix.Vector3 c) : this(null, -1, c)
			{
			}

			public HitResult(System.Collections.Generic.IList<IDrawingElement> path, int childIndex, AldaLix.Vector3 c)
			{
				this.IsHit = true;
				this.HitDisplayables = path;
				this.HitChildIndex = childIndex;
				this.HitPoint = c;
			}

			public static readonly SceneDisplay.HitResult NoHit = new SceneDisplay.HitResult(false);
		}

		/// <summary>
		/// Performs a region scene query and returns displayable objects that are contained by the
		/// rubber band. The query uses the camera volume of the rubber band; items that know their own
		/// region bounds are only returned when they are inside that volume. Labels and nodes within the
		/// rubber band are added as well.
		/// </summary>
		public DisplayWrapper[] RubberBandRegionHitTest(RayPair band)
		{
			System.Collections.Generic.List<DisplayWrapper> l = new System.Collections.Generic.List<DisplayWrapper>();

			IViewHost view = band.View as IViewHost;

			// Corners are normalised to min and max, so the rubber band may be dragged in any
			// direction.
			AldaLix.Vector2 c1 = CameraGeometry.WorldToViewport(view.Camera, band.Start.Origin);
			AldaLix.Vector2 c2 = CameraGeometry.WorldToViewport(view.Camera, band.End.Origin);

			AldaLix.Vector2 c3 = new AldaLix.Vector2(System.Math.Min(c1.x, c2.x), System.Math.Min(c1.y, c2.y));
			AldaLix.Vector2 c4 = new AldaLix.Vector2(System.Math.Max(c1.x, c2.x), System.Math.Max(c1.y, c2.y));

			AldaLix.PlaneBoundedVolume volume = view.Camera.GetCameraToViewportBoxVolume(c3.x, c3.y, c4.x, c4.y);

			IViewHost host = band.View as IViewHost;

			using (OgreBindingInterfaces.IOgreRegionSceneQuery q = this.GetSceneManager().CreatePlaneBoundedVolumeQuery(volume, (uint)(ObjectFlags.Flag1 | ObjectFlags.Flag4 | ObjectFlags.Flag64)))
			{
				this.CollectRegionResults(q, l, (ISceneObject bsp) =>
				{
					if (bsp is IRegionBounded)
					{
						if ((bsp as IRegionBounded).IsInside(volume))
						{
							return true;
						}

						return false;
					}

					return true;
				}, host);
			}

			// A null host means no filtering, so labels and nodes are always included. However,
			// view is the same cast as host and is dereferenced above, so a null host fails before
			// this point.
			if (host == null || host.Labels || host.NodeLabels)
			{
				// The label layer works in pixels. The normalised viewport corners are scaled by
				// the viewport size, for example 0.25 times 800 gives 200.
				IDrawingElement[] labels = this.GetLabelLayer().LabelsInRegion(view.ViewportWidth * c3.x, view.ViewportHeight * c3.y, view.ViewportWidth * c4.x, view.ViewportHeight * c4.y);

				if (labels != null)
				{
					// Each label is mapped to its outermost registered container, and duplicates
					// are dropped so that a group with several labels appears once. Items already
					// found by the volume query can still be added again.
					foreach (IDrawingElement d in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(labels, item => this.FindOutermostDisplayable(item, item is SceneObjectDisplay ? (item as SceneObjectDisplay).ParentSceneNode : (item is SceneGroup ? (item as SceneGroup).ParentSceneNode : null)))))
					{
						l.Add(new DisplayWrapper() { Displayable = d });
					}
				}
			}

			if (host == null || host.Nodes)
			{
				IDrawingElement[] nodes1 = this.GetNodeHitTester().PickVisibleItems
				(
					view.Camera,
					view.Width, view.Height,
					view.ViewportWidth * c3.x, view.ViewportHeight * c3.y,
					view.ViewportWidth * c4.x, view.ViewportHeight * c4.y
				);

				IDrawingElement[] nodes2 = this.GetNodeRegulatorHitTester().PickVisibleItems
				(
					view.Camera,
					view.Width, view.Height,
					view.ViewportWidth * c3.x, view.ViewportHeight * c3.y,
					view.ViewportWidth * c4.x, view.ViewportHeight * c4.y
				);

				// Node and regulator results are mapped to their outermost containers and merged
				// without duplicates between the two sets.
				if (nodes1 != null || nodes2 != null)
				{
					System.Collections.Generic.IEnumerable<IDrawingElement> nodes = System.Linq.Enumerable.Empty<IDrawingElement>();
					System.Collections.Generic.IEnumerable<IDrawingElement> nodesRegulated = System.Linq.Enumerable.Empty<IDrawingElement>();

					System.Func<IDrawingElement, IDrawingElement> func = item => this.FindOutermostDisplayable(item, item is NodePointDisplayable ? (item as NodePointDisplayable).ParentSceneNode : (item is SceneGroup ? (item as SceneGroup).ParentSceneNode : null));

					if (nodes1 != null)
					{
						nodes = System.Linq.Enumerable.Select(nodes1, func);
					}

					if (nodes2 != null)
					{
						nodesRegulated = System.Linq.Enumerable.Select(nodes2, func);
					}

					foreach (IDrawingElement d in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Concat(nodes, nodesRegulated)))
					{
						l.Add(new DisplayWrapper() { Displayable = d });
					}
				}
			}

			return l.ToArray();
		}

		private IDrawingElement FindOutermostDisplayable(IDrawingElement d, OgreBindingInterfaces.IOgreSceneNode ci)
		{
			IDrawingElement outermost = d;

			for (; ci != null; ci = ci.ParentSceneNode)
			{
				ISceneObject sceneObject = null;

				if (objectsByName.TryGetValue(ci.Name, out sceneObject))
				{
					if (sceneObject is IDrawingElement)
					{
						outermost = sceneObject as IDrawingElement;
					}
				}
			}

			return outermost;
		}

		/// <summary>
		/// Internal use only.
		/// </summary>
		internal interface IRegionBounded
		{
			bool IsInside(AldaLix.PlaneBoundedVolume v);
		}

		/// <summary>
		/// Internal use only
		/// </summary>
		internal interface IMouseTarget
		{
			void OnMouseOver(AldaLix.Ray r);
			void OnMouseLeave(AldaLix.Ray r);
			bool OnMouseDown(AldaLix.Ray r);
			bool OnMouseUp(AldaLix.Ray r);
		}

		/// <summary>
		/// Used to tag a moveable class so that queries can be filtered by type.
		/// </summary>
		internal enum ObjectFlags : int
		{
			Flag1 = 1,
			Flag2 = 2,
			Flag4 = 4,
			Flag8 = 8,
			Flag16 = 16,
			Flag32 = 32,
			Flag64 = 64,
			Flag128 = 128,
			Flag256 = 256,
			Flag512 = 512
		}

		/// <summary>
		/// Internal use only
		/// </summary>
		internal interface ISceneObject
		{
			string MoveableName { get; }
			SceneDisplay.HitResult IntersectedBy(AldaLix.Ray r, OgreBindingInterfaces.IOgreViewport v);
			void ReparentTo(OgreBindingInterfaces.IOgreSceneNode ackSceneNode);
			OgreBindingInterfaces.IOgreSceneNode ParentSceneNode { get; }
			AldaLix.Vector3 Translation { get; }
			AldaLix.Vector3 Scale { get; }
			AldaLix.Quaternion Orientation { get; }
		}

		/// <summary>
		/// Internal use only
		/// </summary>
		internal interface IStaticnessDestroyable
		{
			void DestroyForStaticness();
		}

		internal enum ViewFlags : int
		{
			Flag1 = (1 << 0),
			Flag2 = (1 << 1),
			Flag4 = (1 << 2),
			Flag8 = (1 << 3),
			Flag16 = (1 << 4),
			Flag32 = (1 << 5),
			Flag64 = (1 << 6),
			Flag128 = (1 << 7)
		}

		/// <summary>
		/// Creates a node display model object.
		/// </summary>
		public IColorable CreateNode()
		{
			return (this.nodeBillboards.AddDisplayable(AldaLix.Vector3.ZERO) as NodePointDisplayable);
		}

		/// <summary>
		/// Creates a node regulator display model object.
		/// </summary>
		public IColorable CreateNodeRegulator()
		{
			return (this.regulatorBillboards.AddDisplayable(AldaLix.Vector3.ZERO) as NodePointDisplayable);
		}

		/// <summary>
		/// Creates a line display model object.
		/// </summary>
		public IPolylineBuilder CreateLineAt(AldaLix.Vector3 c)
		{
			return new PreviewLine(this, c);
		}

		private delegate bool MouseDownHandler(IMouseTarget target, AldaLix.Ray r);

		/// <summary>
		/// Objects are registered under their moveable name so that query results can be mapped
		/// back to scene objects. A null name is skipped silently, which leaves the object
		/// unpickable.
		/// </summary>
		private T Register<T>(ISceneObject graphicsObject)
		{
			// Register moveables to be queryable
			string ackMoveableName = graphicsObject.MoveableName;

			this.RegisterObjectName(ackMoveableName, graphicsObject);

			return (T)(object)graphicsObject;
		}

		/// <summary>
		/// For internal use only. Removes a moveable from the collection of queryable moveables.
		/// </summary>
		internal void UnregisterObject(ISceneObject o)
		{
			this.RemoveObjectName(o.MoveableName);
		}

		/// <summary>
		/// For internal use only. Adds a moveable to the collection of queryable moveables.
		/// </summary>
		internal void RegisterObjectName(string m, ISceneObject o)
		{
			if (m != null)
			{
				// Registering the same name twice replaces the earlier object.
				objectsByName[m] = o;
			}
		}

		/// <summary>
		/// For internal use only. Removes a moveable from the collection of queryable moveables.
		/// </summary>
		internal void RemoveObjectName(string ackName)
		{
			if (ackName != null)
			{
				objectsByName.Remove(ackName);
			}
		}

		/// <summary>
		/// Creates a vertex handle object.
		/// </summary>
		public IDrawingElement CreateVertexHandleAt(AldaLix.Vector3 c)
		{
			return this.handleBillboards.AddDisplayable(c);
		}

		/// <summary>
		/// Creates a queue display model object.
		/// </summary>
		public ILinkPolyline CreateQueue()
		{
			return this.Register<ILinkPolyline>(new PolylineObject(this));
		}

		/// <summary>
		/// Creates a queue set display model object.
		/// </summary>
		public ILineConfig CreateQueueSet()
		{
			ILineConfig r = CreateRectangle();
			// A queue set is a rectangle with zero size and parameters.
			r.SetParameters(0, 0, 0, 0, 0, EvlaRex.LineStyle.Solid, 0, 0, false);

			return r;
		}

		/// <summary>
		/// Creates a rectangle display model object.
		/// </summary>
		public ILineConfig CreateRectangle()
		{
			return this.Register<ILineConfig>(new RectangleShape(this));
		}

		/// <summary>
		/// Creates a line display model object.
		/// </summary>
		public ILinkConnector CreateLine()
		{
			return this.Register<ILinkConnector>(new Polyline(this));
		}

		/// <summary>
		/// Creates a link line display model object.
		/// </summary>
		public ILinkConnector CreateLinkLine()
		{
			return this.Register<ILinkConnector>(new CameraVisibleEntity(this));
		}

		/// <summary>
		/// Creates a link space line display model object.
		/// </summary>
		public ILinkConnector CreateLinkSpaceLine()
		{
			return this.Register<ILinkConnector>(new TranslucentEntity(this));
		}

		/// <summary>
		/// Creates a polygon display model object.
		/// </summary>
		public ILineStyled CreatePolygon()
		{
			return this.Register<ILineStyled>(new PolygonShape(this));
		}

		/// <summary>
		/// Creates a curve display model object.
		/// </summary>
		public ILinkConnector CreateCurve()
		{
			return this.Register<ILinkConnector>(new CurvedPath(this));
		}

		/// <summary>
		/// Creates a closed curve display model object.
		/// </summary>
		public ILineStyled CreateClosedCurve()
		{
			return this.Register<ILineStyled>(new PointTransformControl(this));
		}

		/// <summary>
		/// Creates an ellipse display model object.
		/// </summary>
		public ILineConfig CreateEllipse()
		{
			return this.Register<ILineConfig>(new EllipseShape(this));
		}

		/// <summary>
		/// Creates a group display model object.
		/// </summary>
		public IDisplayTransform CreateGroup()
		{
			return this.Register<IDisplayTransform>(new SceneGroup(this));
		}

		/// <summary>
		/// Creates a static formation display model object.
		/// </summary>
		public IStaticFormation CreateStaticFormation()
		{
			// Static formations and bounding boxes are not registered, so queries never return
			// them directly.
			return new StaticGroup(this);
		}

		/// <summary>
		/// Creates a static formation reference display model object.
		/// </summary>
		public IDisplayStaticFormation CreateStaticFormationReference()
		{
			return this.Register<IDisplayStaticFormation>(new GroupReference(this));
		}

		/// <summary>
		/// Creates a rich label display model object.
		/// </summary>
		public IDisplayRichLabel CreateRichLabel()
		{
			return this.Register<IDisplayRichLabel>(new RichLabelObject(this));
		}

		/// <summary>
		/// Creates a label display model object.
		/// </summary>
		public ITextBounds CreateLabel()
		{
			return this.CreateLabel(null);
		}

		/// <summary>
		/// Creates a label display model object.
		/// </summary>
		public ITextBounds CreateLabel(IDrawingElement associatedDisplayable)
		{
			return this.Register<ITextBounds>(new SceneObjectDisplay(this, VisibilityMode.Hidden, associatedDisplayable));
		}

		/// <summary>
		/// Creates a node label display model object.
		/// </summary>
		public ITextBounds CreateNodeLabel()
		{
			return this.Register<ITextBounds>(new SceneObjectDisplay(this, VisibilityMode.Visible, null));
		}

		/// <summary>
		/// Creates a dynamic label display model object.
		/// </summary>
		public ITextBounds CreateDynamicLabel()
		{
			return this.Register<ITextBounds>(new SceneObjectDisplay(this, VisibilityMode.Fading, null));
		}

		/// <summary>
		/// Creates an indicator display model object.
		/// </summary>
		public IBitmapLabel CreateIndicator()
		{
			return this.Register<IBitmapLabel>(new HighlightNode(this));
		}

		/// <summary>
		/// Creates a geometry definition object.
		/// </summary>
		public DefinitionBase CreateGeometryDefinition(AldaLix.IGeometrySource s)
		{
			return new GeometryDefinition(this, s);
		}

		/// <summary>
		/// Creates a geometry display model object.
		/// </summary>
		public IDisplayDefinitionHost CreateGeometry()
		{
			return this.Register<IDisplayDefinitionHost>(new SceneGeometry(this));
		}

		/// <summary>
		/// Creates a status label display model object.
		/// </summary>
		public IDisplayText CreateStatusLabel()
		{
			return this.Register<IDisplayText>(new StatusLabelObject(this));
		}

		/// <summary>
		/// Creates a status plot display model object.
		/// </summary>
		public IDisplayPlotChart CreateStatusPlot()
		{
			return this.Register<IDisplayPlotChart>(new StatusPlotObject(this));
		}

		/// <summary>
		/// Creates a status pie display model object.
		/// </summary>
		public IDisplaySlicedChart CreateStatusPie()
		{
			return this.Register<IDisplaySlicedChart>(new Pie3DObject(this));
		}

		/// <summary>
		/// Creates a status chart display model object.
		/// </summary>
		public IDisplayStatusChart CreateStatusChart()
		{
			return this.Register<IDisplayStatusChart>(new StatusChartObject(this));
		}

		/// <summary>
		/// Creates a circular status gauge display model object.
		/// </summary>
		public IDisplayGauge CreateCircularStatusGauge()
		{
			return this.Register<IDisplayGauge>(new CircularGaugeObject(this));
		}

		/// <summary>
		/// Creates a linear status gauge display model object.
		/// </summary>
		public IDisplayGaugeValue CreateLinearStatusGauge()
		{
			return this.Register<IDisplayGaugeValue>(new LinearGaugeObject(this));
		}

		/// <summary>
		/// Creates a status stacked bar display model object.
		/// </summary>
		public IDisplayStackedBar CreateStatusStackedBar()
		{
			return this.Register<IDisplayStackedBar>(new StackedBarSceneObject(this));
		}

		/// <summary>
		/// Creates a button display model object.
		/// </summary>
		public IDisplayClickable CreateButton()
		{
			return this.Register<IDisplayClickable>(new ButtonControl(this));
		}

		/// <summary>
		/// Creates a static formation reference repeatable display model object.
		/// </summary>
		public IDisplayFormation CreateStaticFormationReferenceRepeatable()
		{
			return this.Register<IDisplayFormation>(new RepeatedGeometrySource(this));
		}

		public IDisplayLine CreateBoundingBox()
		{
			return new BoundingBoxVisual(this);
		}

		/// <summary>
		/// Gets the material provider.
		/// </summary>
		public IMaterialFactory MaterialProvider
		{
			get
			{
				return materialFactory;
			}
		}

		/// <summary>
		/// Renders the scene into an image of the given size, for example to make thumbnails.
		/// </summary>
		public System.Drawing.Image CreateImage(int width, int height)
		{
			return sceneManager.ImageCreator.CreateImage
			(
				width,
				height,
				s => this.CreateThumbnailCamera(s),
				true,
				e =>
				{
					// Thumbnail lighting is a half-intensity grey directional light with matching
					// ambient light, shining from a fixed oblique direction.
					OgreBindingInterfaces.IOgreLight ackLight = e.CreateDirectionalLight("light0");
					ackLight.DiffuseColor = new AldaLix.ColourValue(1.0 / 2.0, 1.0 / 2.0, 1.0 / 2.0);
					e.AmbientLight = new AldaLix.ColourValue(1.0 / 2.0, 1.0 / 2.0, 1.0 / 2.0);
					ackLight.Direction = new AldaLix.Vector3(-3.0, -2.0, -1.0).NormalisedCopy;
					return ackLight;
				},
				v =>
				{
					// The background is transparent black and overlays are turned off, so
					// thumbnails contain only geometry.
					v.BackgroundColor = AldaLix.ColourValue.ZERO;
					v.OverlaysEnabled = false;
					return null;
				},
				null
			);
		}

		/// <summary>
		/// Gets the sky object
		/// </summary>
		public ISky Sky
		{
			get
			{
				return this.viewportManager.QueryFactory;
			}
		}

		/// <summary>
		/// Gets the map object.
		/// </summary>
		public IMap Map
		{
			get
			{
				return sceneBinding;
			}
		}

		private OgreBindingInterfaces.IOgreSceneManager sceneManager;

		/// <summary>
		/// Provides access to the underlying Ogre Engine scene manager. This method is for internal use only.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public OgreBindingInterfaces.IOgreSceneManager GetSceneManager()
		{
			return sceneManager;
		}

		private readonly RenderEngine engine;

		/// <summary>
		/// For internal use only. Gets the render engine provided when creating the scene.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public RenderEngine GetEngine()
		{
			return engine;
		}

		private SceneOverlayManager labelLayer;

		/// <summary>
		/// For internal uses only. Creates the single label layer of the scene on first use.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public SceneOverlayManager GetLabelLayer()
		{
			// Created on first use rather than in the constructor, and not thread-safe.
			if (labelLayer == null)
			{
				labelLayer = new SceneOverlayManager(this);
			}

			return labelLayer;
		}

		private System.Action<IModelScene> disposing;

		/// <summary>
		/// Called when the scene is about to be destroyed. This is called at the start of Dispose before any of the managers are disposed.
		/// </summary>
		public event System.Action<IModelScene> Disposing
		{
			add
			{
				System.Action<IModelScene> originalValue = disposing;

				for (;;)
				{
					System.Action<IModelScene> comparisonValue = originalValue;

					System.Action<IModelScene> newValue = (System.Action<IModelScene>)System.Delegate.Combine(comparisonValue, value);

					originalValue = System.Threading.Interlocked.CompareExchange(ref disposing, newValue, comparisonValue);

					if (originalValue == comparisonValue)
					{
						break;
					}
				}
			}
			remove
			{
				System.Action<IModelScene> originalValue = disposing;

				for (;;)
				{
					System.Action<IModelScene> comparisonValue = originalValue;

					System.Action<IModelScene> newValue = (System.Action<IModelScene>)System.Delegate.Remove(comparisonValue, value);

					originalValue = System.Threading.Interlocked.CompareExchange(ref disposing, newValue, comparisonValue);

					if (originalValue == comparisonValue)
					{
						break;
					}
				}
			}
		}

		private void RaiseDisposing()
		{
			if (disposing != null)
			{
				this.disposing(this);
			}
		}

		/// <summary>
		/// Disposes all of the resources managed by the scene.
		/// </summary>
		public void Dispose()
		{
			// Disposing handlers run first, while all managers are still alive.
			this.RaiseDisposing();

			if (overlayManager != null)
			{
				overlayManager.Dispose();
			}

			if (shadowController != null)
			{
				shadowController.Dispose();
			}

			if (sceneBinding != null)
			{
				sceneBinding.Dispose();
			}

			// These four fields are set only when a root existed at construction. Without one,
			// they are null here and the calls throw.
			this.GetPointHitTester().Dispose();
			this.GetOverlayLayer().Dispose();
			this.GetLabelRegistry().Dispose();
			this.GetShapeRegistry().Dispose();

			foreach (System.Collections.Generic.KeyValuePair<System.Guid, MaterialBuilder> kvp in resourcesById)
			{
				kvp.Value.Dispose();
			}

			resourcesById.Clear();

			if(this.sceneManager != null)
			{
				// The scene manager is destroyed after everything that used it, and the field is
				// cleared so that a second Dispose skips this step.
				engine.EnsureRoot().DestroySceneManager(this.sceneManager);
				this.sceneManager = null;
			}

			// Frame handlers are dropped so that a disposed scene raises no more frames. Depth and
			// disposing handlers are kept.
			frameHandlers = null;

			// The label layer is created lazily, so it may not exist. It is disposed last and
			// cleared.
			if (labelLayer != null)
			{
				labelLayer.Dispose();
				labelLayer = null;
			}
		}

		internal AldaLix.AxisAlignedBox GetBoundingBox(ISceneObject d, OgreBindingInterfaces.IOgreViewport v)
		{
			if (d is SceneGroup)
			{
				return (d as SceneGroup).ComputeBounds();
			}
			else if (d is NodePointDisplayable)
			{
				NodePointDisplayable handle = d as NodePointDisplayable;

				// A node's box is a cube 8 pixels in each direction around its position, converted
				// to world units for this viewport. Its size therefore depends on zoom.
				double handleDistance = CameraGeometry.PixelsToWorldDistance(8.0, handle.GetPosition(), v);

				AldaLix.Vector3 handleSize = new AldaLix.Vector3(handleDistance, handleDistance, handleDistance);

				return new AldaLix.AxisAlignedBox(handle.GetPosition() - handleSize, handle.GetPosition() + handleSize);
			}
			else
			{
				AldaLix.AxisAlignedBox box = new AldaLix.AxisAlignedBox();

				if (this.GetSceneManager().GetEntityWorldBoundingBox(d.MoveableName, out box))
				{
					return box;
				}
				else
				{
					// An entity with no world bounding box yields a default box.
					return new AldaLix.AxisAlignedBox();
				}
			}
		}

		/// <summary>
		/// For internal use only. Attaches a viewport to the managers of the scene.
		/// </summary>
		internal void AttachViewport(OgreBindingInterfaces.IOgreViewport v)
		{
			// Attach registers with the viewport manager first. Detach removes from it last, in
			// mirror order, so that the other managers can rely on it while they subscribe or
			// unsubscribe.
			this.viewports.Add(v);

			this.viewportManager.AddViewport(v);

			this.handleBillboards.SubscribeViewport(v);

			this.lineArrows.SubscribeViewport(v);

			this.areaArrows.SubscribeViewport(v);

			this.nodeBillboards.SubscribeViewport(v);

			this.regulatorBillboards.SubscribeViewport(v);

			this.overlayManager.AddViewport(v);

			this.shadowController.AddViewport(v);

			this.sceneBinding.Attach(v);
		}

		/// <summary>
		/// For internal use only. Detaches a viewport from the managers of the scene.
		/// </summary>
		internal void DetachViewport(OgreBindingInterfaces.IOgreViewport v)
		{
			this.handleBillboards.UnsubscribeViewport(v);

			this.lineArrows.UnsubscribeViewport(v);

			this.areaArrows.UnsubscribeViewport(v);

			this.nodeBillboards.UnsubscribeViewport(v);

			this.regulatorBillboards.UnsubscribeViewport(v);

			this.overlayManager.RemoveViewport(v);

			this.shadowController.RemoveViewport(v);

			this.sceneBinding.Detach(v);

			this.viewportManager.RemoveViewport(v);

			this.viewports.Remove(v);
		}

		private AldaLix.ColourValue backgroundColour;

		/// <summary>
		/// For internal use only. Gets the background colour.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public AldaLix.ColourValue GetBackgroundColour()
		{
			return backgroundColour;
		}

		/// <summary>
		/// For internal use only. Sets the background colour.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetBackgroundColour(AldaLix.ColourValue value)
		{
			backgroundColour = value;
		}

		private readonly PointHitTester pointHitTester;

		[System.Runtime.CompilerServices.SpecialName]
		internal PointHitTester GetPointHitTester()
		{
			return pointHitTester;
		}

		private readonly OverlayLayer overlayLayer;

		[System.Runtime.CompilerServices.SpecialName]
		internal OverlayLayer GetOverlayLayer()
		{
			return overlayLayer;
		}

		private readonly GeometryCache labelRegistry;

		[System.Runtime.CompilerServices.SpecialName]
		internal GeometryCache GetLabelRegistry()
		{
			return labelRegistry;
		}

		private readonly ShapeRegistry shapeRegistry;

		[System.Runtime.CompilerServices.SpecialName]
		internal ShapeRegistry GetShapeRegistry()
		{
			return shapeRegistry;
		}

		private string environmentMapName;

		/// <summary>
		/// Sets the environment map material name and passes it to the Ogre Engine. Null is stored as string.Empty.
		/// </summary>
		internal void SetEnvironmentMap2(string p)
		{
			// A null map name is stored as string.Empty, so the getter never returns null after
			// this call.
			this.environmentMapName = p ?? string.Empty;

			this.GetSceneManager().SetEnvironmentMap(this.environmentMapName, MaterialBuilder.GetEnvironmentMapSettings(this));
		}

		/// <summary>
		/// Captures the mouse target and passes the mouse down event to it.
		/// </summary>
		private bool CaptureMouseTarget(IMouseTarget c, AldaLix.Ray v)
		{
			// The target is captured before its handler runs. It stays captured whatever
			// OnMouseDown returns, until ReleaseMouse.
			capturedTarget = c;

			return c.OnMouseDown(v);
		}

		private OgreBindingInterfaces.IOgreCamera CreateThumbnailCamera(OgreBindingInterfaces.IOgreSceneManager s)
		{
			// The camera name is fixed, so the image creator's scene manager s must not already
			// hold a camera with this name.
			OgreBindingInterfaces.IOgreCamera c = s.CreateCamera("thumbnailcam");

			c.ProjectionType = OgreBindingInterfaces.OgreCameraProjection.Perspective;
			c.AspectRatio = 1;
			c.NearClipDistance = 0.1;

			AldaLix.AxisAlignedBox bounds = CameraGeometry.ComputeSceneBounds(sceneManager.RootSceneNode);

			AldaLix.Vector3 halfSize = AldaLix.Vector3.ZERO;
			AldaLix.Vector3 center = AldaLix.Vector3.ZERO;

			// An infinite or empty scene bound leaves the camera at the origin with zero distance.
			if (bounds.IsFinite)
			{
				halfSize = bounds.Maximum - bounds.Center;
				center = bounds.Center;
			}

			c.Position = center;

			// Places the camera at the distance where a sphere of radius halfSize.Length just fits
			// the vertical field of view: distance = r / sin(fov/2). With a 90-degree field of
			// view and r = 10, that is about 14.14. The aspect ratio is 1, so the horizontal fit
			// matches.
			double d1 = 1.0 / System.Math.Sin(c.FOVy.ValueRadians / 2.0);
			double d2 = halfSize.Length * d1;

			// Looks down the diagonal from the (+1, +1, +1) side for an isometric-style view.
			c.Position += (new AldaLix.Vector3(+1, +1, +1)).NormalisedCopy * d2;

			c.LookAt(center);

			return c;
		}
	}
}

namespace App.ChartHosting
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using App.Elements2;
	using App.ModelHelper;
	using AutoCompleteUi;
	using Displays;
	using OgreBindingInterfaces;

	/// <summary>
	/// The screen overlays of one scene: it keeps the viewports the scene is shown in and whether
	/// the help is shown, and tells its listeners when that changes so the views redraw.
	/// </summary>
	internal sealed class OverlayManager : IDisposable
	{
		private readonly SceneDisplay scene;
		private readonly List<IOgreViewport> viewports = new List<IOgreViewport>();
		private readonly List<Action<OverlayManager>> changedHandlers = new List<Action<OverlayManager>>();
		private bool helpVisible;

		public OverlayManager(SceneDisplay scene)
		{
			this.scene = scene;
		}

		public bool IsHelpVisible()
		{
			return helpVisible;
		}

		public void AddViewport(IOgreViewport viewport)
		{
			if (!viewports.Contains(viewport))
			{
				viewports.Add(viewport);
			}
		}

		public void RemoveViewport(IOgreViewport viewport)
		{
			viewports.Remove(viewport);
		}

		public void AddChangedHandler(Action<OverlayManager> handler)
		{
			changedHandlers.Add(handler);
		}

		public void ToggleHelp()
		{
			helpVisible = !helpVisible;
			RaiseChanged();
		}

		public ViewChangeAdjuster CreateViewChangeAdjuster(IOgreViewport viewport)
		{
			return new ViewChangeAdjuster(this, viewport);
		}

		private void RaiseChanged()
		{
			foreach (Action<OverlayManager> handler in changedHandlers.ToArray())
			{
				handler(this);
			}
		}

		public void Dispose()
		{
			viewports.Clear();
			changedHandlers.Clear();
		}

		/// <summary>
		/// Follows one viewport through a change of view; the overlays are told again once the
		/// change is complete.
		/// </summary>
		internal sealed class ViewChangeAdjuster : IDisposable
		{
			private OverlayManager owner;
			private readonly IOgreViewport viewport;

			public ViewChangeAdjuster(OverlayManager owner, IOgreViewport viewport)
			{
				this.owner = owner;
				this.viewport = viewport;
			}

			public void AdjustForViewChange(MibeRix.ViewType fromType, MibeRix.ViewType toType, float progress)
			{
				if (owner != null && progress >= 1f && owner.viewports.Contains(viewport))
				{
					owner.RaiseChanged();
				}
			}

			public void Dispose()
			{
				owner = null;
			}
		}
	}

	/// <summary>
	/// What the circular and linear gauge panels share: the gauge the engine host makes on first
	/// use, drawn as the panel's texture, with its value and its disposal.
	/// </summary>
	internal abstract class GaugeObject<TAxis> : DynamicTextureMoveable, IDisposable where TAxis : class, IChartAxis
	{
		private TAxis gauge;

		protected GaugeObject(SceneDisplay scene) : base(scene)
		{
		}

		/// <summary>The gauge the engine host makes for the panel's owner.</summary>
		protected abstract TAxis CreateGauge();

		protected TAxis GetGauge()
		{
			if (this.gauge == null)
			{
				this.gauge = this.CreateGauge();
			}
			return this.gauge;
		}

		protected override IChartImageGenerator CreateImageGenerator(double width, double height)
		{
			return this.GetGauge().CreateImageGenerator(width, height);
		}

		public double Value
		{
			get { return this.GetGauge().Value; }
			set
			{
				if (this.GetGauge().Value != value)
				{
					this.GetGauge().Value = value;
					this.RequestRedraw();
				}
			}
		}

		public void Dispose()
		{
			(this.gauge as IDisposable)?.Dispose();
			this.gauge = null;
		}
	}

	/// <summary>
	/// A textured panel that draws a circular gauge; the gauge comes from the engine host and the
	/// texture is redrawn whenever its settings or value change.
	/// </summary>
	internal class CircularGaugeObject : GaugeObject<IChartAxis>, IDisplayGauge, IDrawingElement
	{
		private static int nameCounter;

		public CircularGaugeObject(SceneDisplay scene) : base(scene)
		{
		}

		protected override string NextObjectName
		{
			get { return "CircularGauge3D" + (++nameCounter).ToString(); }
		}

		protected override IChartAxis CreateGauge()
		{
			return this.GetContext().GetEngine().GetHost()?.CreateCircularGaugeProviderFunc?.Invoke(this.GetContext().GetOwner());
		}

		public void SetParameters(double width, double length, double rotation, double minimum, double maximum, int ticks, string lookIndex, double height)
		{
			bool changed = this.SetDimensions(width, length, rotation, height);
			IChartAxis axis = this.GetGauge();
			if (axis.Min != minimum || axis.Max != maximum || axis.Ticks != ticks || axis.LookIndex != lookIndex)
			{
				axis.Min = minimum;
				axis.Max = maximum;
				axis.Ticks = ticks;
				axis.LookIndex = lookIndex;
				this.MarkTextureDirty();
				changed = true;
			}
			this.Rebuild(false);
			if (changed)
			{
				this.GetContext().RaiseFrame();
			}
		}
	}

	/// <summary>
	/// A textured panel that draws a linear gauge lying or standing as its orientation says.
	/// </summary>
	internal class LinearGaugeObject : GaugeObject<IOrientable>, IDisplayGaugeValue, IDrawingElement
	{
		private static int nameCounter;

		public LinearGaugeObject(SceneDisplay scene) : base(scene)
		{
		}

		protected override string NextObjectName
		{
			get { return "LinearGauge3D" + (++nameCounter).ToString(); }
		}

		protected override IOrientable CreateGauge()
		{
			return this.GetContext().GetEngine().GetHost()?.CreateLinearGaugeProviderFunc?.Invoke(this.GetContext().GetOwner());
		}

		public void SetParameters(double width, double length, double rotation, double minimum, double maximum, int ticks, string lookIndex, ShapeKind orientation, double height)
		{
			bool changed = this.SetDimensions(width, length, rotation, height);
			IOrientable axis = this.GetGauge();
			if (axis.Min != minimum || axis.Max != maximum || axis.Ticks != ticks || axis.LookIndex != lookIndex || axis.Orientation != orientation)
			{
				axis.Min = minimum;
				axis.Max = maximum;
				axis.Ticks = ticks;
				axis.LookIndex = lookIndex;
				axis.Orientation = orientation;
				this.MarkTextureDirty();
				changed = true;
			}
			this.Rebuild(false);
			if (changed)
			{
				this.GetContext().RaiseFrame();
			}
		}
	}

	/// <summary>
	/// A textured panel of text over its back colour; the subclass draws the text into the
	/// panel's texture.
	/// </summary>
	internal abstract class TextPanelObject : DynamicTextureMoveable
	{
		protected string text = string.Empty;
		protected uint backColor;

		protected TextPanelObject(SceneDisplay scene) : base(scene)
		{
		}

		protected override IChartImageGenerator CreateImageGenerator(double width, double height)
		{
			return new PanelImageGenerator(this, width, height);
		}

		/// <summary>Draws the text into the panel, over the back colour already filled in.</summary>
		protected abstract void DrawText(Graphics g, RectangleF destRect);

		public string Text
		{
			get { return this.text; }
			set
			{
				string newText = value ?? string.Empty;
				if (this.text != newText)
				{
					this.text = newText;
					this.RequestRedraw();
				}
			}
		}

		private sealed class PanelImageGenerator : IChartImageGenerator, IDisposable
		{
			private readonly TextPanelObject owner;
			private readonly double width;
			private readonly double height;

			public PanelImageGenerator(TextPanelObject owner, double width, double height)
			{
				this.owner = owner;
				this.width = width;
				this.height = height;
			}

			public SizeF ImageSize(double pixelsPerMeter)
			{
				return new SizeF((float)width, (float)height);
			}

			public void DrawToBitmap(Bitmap bitmap, RectangleF destRect, double scaleX, double scaleY, double textScale)
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.ScaleTransform((float)scaleX, (float)scaleY);
					using (SolidBrush back = new SolidBrush(Color.FromArgb((int)owner.backColor)))
					{
						g.FillRectangle(back, destRect);
					}
					owner.DrawText(g, destRect);
				}
			}

			public void Dispose()
			{
			}
		}
	}

	/// <summary>
	/// A textured panel showing one line of text in its text colour over its back colour; the
	/// text is sized to fill the panel.
	/// </summary>
	internal class StatusLabelObject : TextPanelObject, IDisplayText, IDrawingElement
	{
		private static int nameCounter;
		private uint textColor;

		public StatusLabelObject(SceneDisplay scene) : base(scene)
		{
		}

		protected override string NextObjectName
		{
			get { return "StatusLabel3D" + (++nameCounter).ToString(); }
		}

		public void SetParameters(double width, double length, double rotation, uint backColor, uint textColor, double height)
		{
			bool changed = this.SetDimensions(width, length, rotation, height);
			if (this.backColor != backColor || this.textColor != textColor)
			{
				this.backColor = backColor;
				this.textColor = textColor;
				this.MarkTextureDirty();
				changed = true;
			}
			this.Rebuild(false);
			if (changed)
			{
				this.GetContext().RaiseFrame();
			}
		}

		protected override void DrawText(Graphics g, RectangleF destRect)
		{
			if (this.text.Length == 0)
			{
				return;
			}
			using (Font measureFont = new Font(FontFamily.GenericSansSerif, 10))
			{
				// The text is measured at 10 points and the font scaled so the text fills
				// the panel without leaving it.
				SizeF measured = g.MeasureString(this.text, measureFont);
				float fit = Math.Min(destRect.Width / Math.Max(1f, measured.Width), destRect.Height / Math.Max(1f, measured.Height));
				if (fit <= 0 || float.IsNaN(fit) || float.IsInfinity(fit))
				{
					return;
				}
				using (Font font = new Font(FontFamily.GenericSansSerif, 10 * fit))
				using (SolidBrush fore = new SolidBrush(Color.FromArgb((int)this.textColor)))
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					g.DrawString(this.text, font, fore, destRect, format);
				}
			}
		}
	}

	/// <summary>
	/// A textured panel showing text marked up with B, I, U, FONT and colour tags over its back
	/// colour, wrapped after the given number of characters per line.
	/// </summary>
	internal class RichLabelObject : TextPanelObject, IDisplayRichLabel, IDrawingElement
	{
		private static int nameCounter;
		private int charsPerLine;
		private EvlaRex.RichLabelDefaultFont defaultFont;

		public RichLabelObject(SceneDisplay scene) : base(scene)
		{
		}

		protected override string NextObjectName
		{
			get { return "RichLabel3D" + (++nameCounter).ToString(); }
		}

		public void SetParameters(double width, double length, double rotation, uint backColor, int charsPerLine, double height, EvlaRex.RichLabelDefaultFont defaultFont)
		{
			bool changed = this.SetDimensions(width, length, rotation, height);
			if (this.backColor != backColor || this.charsPerLine != charsPerLine || this.defaultFont != defaultFont)
			{
				this.backColor = backColor;
				this.charsPerLine = charsPerLine;
				this.defaultFont = defaultFont;
				this.MarkTextureDirty();
				changed = true;
			}
			this.Rebuild(false);
			if (changed)
			{
				this.GetContext().RaiseFrame();
			}
		}

		protected override void DrawText(Graphics g, RectangleF destRect)
		{
			string defaultFamily = this.defaultFont == EvlaRex.RichLabelDefaultFont.Monospaced ? FontFamily.GenericMonospace.Name : FontFamily.GenericSansSerif.Name;
			int perLine = Math.Max(1, this.charsPerLine);
			// The font size makes one line of charsPerLine characters as wide as the panel.
			float size;
			using (Font probe = new Font(defaultFamily, 10))
			{
				float charWidth = g.MeasureString(new string('x', perLine), probe).Width / perLine;
				size = 10f * destRect.Width / Math.Max(1f, charWidth * perLine);
			}
			if (size <= 0 || float.IsNaN(size) || float.IsInfinity(size))
			{
				return;
			}
			var bold = 0;
			var italic = 0;
			var underline = 0;
			var colors = new Stack<Color>();
			var fonts = new Stack<string>();
			float x = destRect.Left;
			float y = destRect.Top;
			int column = 0;
			float lineHeight = 0;
			foreach (App.Model2.RichTextParser.TextRun run in new App.Model2.RichTextParser().Parse(this.text))
			{
				// The parser's run styles for the tags: B opens PlainAlt and closes
				// Underline, I opens Bold and closes UnderlineAlt, U opens BoldAlt and
				// closes ColorRun, a colour opens Italic and closes ColorRunAlt, a font
				// opens ItalicAlt and closes FontRun.
				switch (run.Style)
				{
					case App.Model2.RichTextParser.RunStyle.PlainAlt: bold++; continue;
					case App.Model2.RichTextParser.RunStyle.Underline: bold = Math.Max(0, bold - 1); continue;
					case App.Model2.RichTextParser.RunStyle.Bold: italic++; continue;
					case App.Model2.RichTextParser.RunStyle.UnderlineAlt: italic = Math.Max(0, italic - 1); continue;
					case App.Model2.RichTextParser.RunStyle.BoldAlt: underline++; continue;
					case App.Model2.RichTextParser.RunStyle.ColorRun: underline = Math.Max(0, underline - 1); continue;
					case App.Model2.RichTextParser.RunStyle.Italic: colors.Push(run.Color); continue;
					case App.Model2.RichTextParser.RunStyle.ColorRunAlt: if (colors.Count > 0) colors.Pop(); continue;
					case App.Model2.RichTextParser.RunStyle.ItalicAlt: fonts.Push(run.Text); continue;
					case App.Model2.RichTextParser.RunStyle.FontRun: if (fonts.Count > 0) fonts.Pop(); continue;
				}
				FontStyle style = (bold > 0 ? FontStyle.Bold : 0) | (italic > 0 ? FontStyle.Italic : 0) | (underline > 0 ? FontStyle.Underline : 0);
				using (Font font = new Font(fonts.Count > 0 ? fonts.Peek() : defaultFamily, size, style))
				using (SolidBrush brush = new SolidBrush(colors.Count > 0 ? colors.Peek() : Color.Black))
				{
					lineHeight = Math.Max(lineHeight, font.GetHeight(g));
					string[] lines = (run.Text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
					for (int i = 0; i < lines.Length; i++)
					{
						if (i > 0)
						{
							x = destRect.Left;
							y += lineHeight;
							column = 0;
						}
						string rest = lines[i];
						while (rest.Length > 0)
						{
							// A line breaks after charsPerLine characters.
							int take = Math.Min(rest.Length, perLine - column);
							if (take <= 0)
							{
								x = destRect.Left;
								y += lineHeight;
								column = 0;
								continue;
							}
							string piece = rest.Substring(0, take);
							g.DrawString(piece, font, brush, x, y, StringFormat.GenericTypographic);
							x += g.MeasureString(piece, font, PointF.Empty, StringFormat.GenericTypographic).Width;
							column += take;
							rest = rest.Substring(take);
						}
					}
				}
			}
		}
	}
}

namespace App.ChartHosting
{
	using System;
	using App.Elements2;
	using App.ModelHelper;
	using AutoCompleteUi;
	using Displays;

	/// <summary>
	/// A textured panel that draws a time plot; the plot model is made lazily over the engine
	/// host and redraws the texture whenever it changes.
	/// </summary>
	internal class StatusPlotObject : DynamicTextureMoveable, IDisplayPlotChart, IDrawingElement, IDisposable
	{
		private static int nameCounter;
		private global::AgentModel.aKp.TimePlotChart plot;

		public StatusPlotObject(SceneDisplay scene) : base(scene)
		{
		}

		protected override string NextObjectName
		{
			get { return "StatusPlot3D" + (++nameCounter).ToString(); }
		}

		protected override IChartImageGenerator CreateImageGenerator(double width, double height)
		{
			return this.GetPlot().CreateImageGenerator(width, height);
		}

		private global::AgentModel.aKp.TimePlotChart GetPlot()
		{
			if (this.plot == null)
			{
				this.plot = new global::AgentModel.aKp.TimePlotChart(this.OnPlotChanged, this.GetContext().GetEngine().GetHost());
			}
			return this.plot;
		}

		public void SetParameters(double width, double length, double rotation, string title, string xTitle, string yTitle, int rangeInterval, int rangeUnit, DateTime startTime, string look, double textScale, EvlaRex.Summarization summarization = EvlaRex.Summarization.None, EvlaRex.Aggregation aggregation = EvlaRex.Aggregation.None)
		{
			bool changed = this.SetDimensions(width, length, rotation);
			if (this.GetPlot().SetupPlot(title, xTitle, yTitle, rangeInterval, rangeUnit, startTime, look, textScale, summarization, aggregation))
			{
				this.MarkTextureDirty();
				changed = true;
			}
			this.Rebuild(false);
			if (changed)
			{
				this.GetContext().RaiseFrame();
			}
		}

		public IPlotSeries GetOrCreatePlotLine(int index)
		{
			PlotLineEntry entry = this.GetPlot().GetOrCreatePlotLine(index);
			if (entry.IsVisible)
			{
				this.RequestRedraw();
			}
			return entry.PlotLine;
		}

		public void RemovePlotLine(int index)
		{
			this.GetPlot().RemovePlotLine(index);
		}

		public void ClearValues()
		{
			this.GetPlot().ClearValues();
		}

		public void Dispose()
		{
			if (this.plot != null)
			{
				this.plot.Destroy();
				this.plot = null;
			}
		}

		private void OnPlotChanged()
		{
			this.RequestRedraw();
		}
	}
}

namespace App.ChartHosting
{
	using System.Collections.Generic;
	using System.Linq;
	using OgreBindingInterfaces;

	/// <summary>
	/// The meshes as the scene draws them, one per source mesh, made on first use and shared by
	/// every holder until the last one lets it go.
	/// </summary>
	internal abstract class MeshDefinitionCache<TSource> : System.IDisposable where TSource : class
	{
		private readonly SceneDisplay scene;
		private readonly Dictionary<TSource, MeshDefinition> meshes = new Dictionary<TSource, MeshDefinition>();

		protected MeshDefinitionCache(SceneDisplay scene)
		{
			this.scene = scene;
		}

		protected MeshDefinition Acquire(TSource source, IOgreMeshInfo meshInfo, int subMeshCount)
		{
			MeshDefinition mesh;
			if (!meshes.TryGetValue(source, out mesh))
			{
				// Each sub-mesh's instances are made under a name of their own, built from the
				// mesh and the sub-mesh's position; zero visibility flags leave the defaults.
				string meshName = meshInfo.MeshName;
				mesh = new MeshDefinition
				{
					Name = meshName,
					Meshes = Enumerable.Range(0, subMeshCount).Select(index => new MeshDefinition.SubMeshDefinition(meshName, index, meshName + "::SubMesh" + index.ToString())).ToArray(),
					PerSubMeshVisibilityFlags = new uint[subMeshCount],
					IsUsingHardwareSkinning = meshInfo.HasSkeleton,
					Scene = scene,
				};
				meshes[source] = mesh;
			}
			return mesh;
		}

		/// <summary>
		/// Forgets the mesh of the source and removes the instance managers its drawings made.
		/// </summary>
		protected void Release(TSource source)
		{
			MeshDefinition mesh;
			if (source != null && meshes.TryGetValue(source, out mesh))
			{
				meshes.Remove(source);
				DestroyInstanceManagers(mesh);
			}
		}

		private void DestroyInstanceManagers(MeshDefinition mesh)
		{
			foreach (MeshDefinition.SubMeshDefinition subMesh in mesh.Meshes)
			{
				if (subMesh.GeometryHardwareData != null)
				{
					scene.GetSceneManager().DestroyInstanceManager(subMesh.GeometryHardwareData);
				}
			}
		}

		/// <summary>
		/// Lets every mesh go with the scene.
		/// </summary>
		public void Dispose()
		{
			foreach (MeshDefinition mesh in meshes.Values)
			{
				DestroyInstanceManagers(mesh);
			}
			meshes.Clear();
		}
	}

	/// <summary>
	/// The meshes of the scene's geometry definitions.
	/// </summary>
	internal sealed class PointHitTester : MeshDefinitionCache<GeometryDefinition>
	{
		public PointHitTester(SceneDisplay scene) : base(scene)
		{
		}

		public MeshDefinition SetupGeometryRuntime(GeometryDefinition definition)
		{
			return Acquire(definition, definition.EnsureMesh(), definition.Geometry.Pieces.Count());
		}

		public void DisposeGeometryRuntime(GeometryDefinition definition)
		{
			Release(definition);
		}
	}

	/// <summary>
	/// The meshes of the scene's static groups, which group references draw.
	/// </summary>
	internal sealed class OverlayLayer : MeshDefinitionCache<StaticGroup>
	{
		public OverlayLayer(SceneDisplay scene) : base(scene)
		{
		}

		public MeshDefinition AcquireMesh(StaticGroup group)
		{
			return Acquire(group, group.MeshInfo, group.Pieces.Count());
		}

		public void ReleaseMesh(StaticGroup group)
		{
			Release(group);
		}
	}
}

namespace App.ChartHosting
{
	internal partial class MeshDefinition
	{
		/// <summary>
		/// The scene the mesh is drawn in; its drawings are made there.
		/// </summary>
		public SceneDisplay Scene { get; set; }

		/// <summary>
		/// A new drawing of the mesh on the node. A mesh animated by hardware skinning or pose
		/// animation is drawn as one regular entity, so the animation runs on it; any other mesh
		/// is drawn as instanced entities.
		/// </summary>
		public MeshObjectBase CreateEntity(OgreBindingInterfaces.IOgreSceneNode node)
		{
			if (IsUsingHardwareSkinning || IsUsingHardwarePoseAnimation)
			{
				return new SkeletonAnimatedMesh(Scene, this, node);
			}
			return new InstancedMesh(Scene, this, node);
		}

		public MeshObjectBase CreateRenderInstance(OgreBindingInterfaces.IOgreSceneNode node) => CreateEntity(node);
	}
}

namespace App.ChartHosting
{
	using System.Collections.Generic;
	using App.Elements2;

	/// <summary>
	/// The scene's registered shapes that are drawn from a mesh of their own; the viewport calls
	/// PrepareFrame once before each frame so every shape whose size changed has its mesh rebuilt
	/// before it is drawn.
	/// </summary>
	internal sealed class ShapeRegistry : System.IDisposable
	{
		private readonly SceneDisplay scene;
		private readonly List<DynamicTextureMoveable> shapes = new List<DynamicTextureMoveable>();

		public ShapeRegistry(SceneDisplay scene)
		{
			this.scene = scene;
		}

		public void Register(DynamicTextureMoveable shape)
		{
			if (shape != null && !shapes.Contains(shape))
			{
				shapes.Add(shape);
			}
		}

		public void Unregister(DynamicTextureMoveable shape)
		{
			shapes.Remove(shape);
		}

		/// <summary>
		/// Rebuilds the mesh of each registered shape that is out of date; an up-to-date shape is
		/// left as it is.
		/// </summary>
		public void PrepareFrame()
		{
			foreach (DynamicTextureMoveable shape in shapes.ToArray())
			{
				shape.Rebuild(false);
			}
		}

		public void Dispose()
		{
			shapes.Clear();
		}
	}
}
