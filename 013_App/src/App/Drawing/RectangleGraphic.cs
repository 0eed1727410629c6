/*
 * Models a resizable, rotatable rectangle graphic whose size comes from a PenStyle definition
 * multiplied by one uniform scale, plus surface decorations that map material slots to materials.
 * The nested RectangleDisplay creates one scene geometry per display instance. On each update it
 * places that geometry, picks an animation and its time offset, then pushes the owner's decoration
 * materials onto it. Cached sizes follow the definition's version number, and the bounding box is
 * rebuilt lazily after any setter clears its valid flag. XML persistence writes and reads center,
 * rotation, scale, definition and decorations. Random idle choices come from one static generator
 * shared by all instances.
 */
namespace App.Drawing
{
    using ChangeKind = AgentPopulations.ChangeKind;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using AddInContexts;
    using AgentModel;
    using AgentPopulations;
    using App.Facility;
    using App.Model;
    using App.Model2;
    using App.ModelHelper;
    using Displays;
    using Parsing;
    using Presentation;
    using PropertyGrid;
    using Dorvetec;
    using EvlaRex;
    using AldaLix;
    using ValueProviders;

    /// <summary>
    /// A rectangle graphic, scalable in all dimensions, with optional animation and decorations.
    /// </summary>
    internal class RectangleGraphic : IDisplayContainer, IPositionedObject, IRectangleEditor, IMaterialSetter, IGridObject, IXmlPersistable, IRotatable, IByteCounted, IOwnershipCheck, IAnimatable
    {
        #region RectangleDisplay

        /// <summary>
        /// Draws one placement of the owning graphic. It keeps its own animation clock and idle and
        /// moving timers, and reads size, definition, decorations and animation settings from the
        /// owner on every update.
        /// </summary>
        private class RectangleDisplay : IDisplayUpdater, IDisplayInstance
        {
            private RectangleGraphic owner;
            private IDisplayDefinitionHost display;
            /// <summary>
            /// The clip last sent to the display. It is used to detect a clip switch and to clear
            /// the display when no clip is selected.
            /// </summary>
            private AnimationClip currentAnimation = null;
            /// <summary>
            /// Set during an update only when the idle branch ran for a stationary agent. The next
            /// update reads it as prevAppliedRandom and keeps the idle timers; otherwise they are
            /// reset.
            /// </summary>
            private bool appliedRandomIdle = false;
            /// <summary>
            /// Upper bound, in seconds, of the random wait before the next idle clip starts.
            /// </summary>
            private const double MaxIdleDelaySeconds = 120.0;
            private double nextIdleStart;
            private double idleEnd;
            private double idleStart;
            private AnimationClip idleAnimation;
            private bool idlePlaying;
            /// <summary>
            /// lastMovingTime and movingProgress hold the integrated playback position of the
            /// moving clip. A change of agent speed therefore changes the playback rate without a
            /// jump.
            /// </summary>
            private double lastMovingTime;
            private double movingProgress;
            /// <summary>
            /// DateTime.MaxValue means the clock is not started. Every real time compares below it,
            /// so the next GetElapsedSeconds call anchors the clock at that time.
            /// </summary>
            private DateTime animationStartTime;

            public RectangleDisplay(RectangleGraphic rectangle, IModelScene graphicContext, ChangeKind context, Vector3 offset)
            {
                animationStartTime = DateTime.MaxValue;
                Offset = offset;
                owner = rectangle;
                // The geometry is created once per display and tagged with the owner.
                // DestroyGraphics is the only place that releases it.
                display = graphicContext.CreateGeometry();
                display.Object = owner;
                // The first update passes no process, so GetSpeed yields NaN and only
                // speed-independent clips can be chosen.
                UpdateGraphics(DisplayGroupKind.Static, graphicContext, context, Vector3.UNIT_SCALE);
            }

            public void UpdateGraphics(DisplayGroupKind transform, IModelScene graphicContext, ChangeKind context, Vector3 scale, IDisplayTransform parentGroup = null, ObjectRunSpace proc = null, PlacementContext overr = null)
            {
                // This overload supplies AnimationTarget.Cwa as the influences.
                UpdateGraphics(transform, graphicContext, context, scale, parentGroup, proc, overr, AnimationTarget.Cwa);
            }

            public void UpdateGraphics(DisplayGroupKind transform, IModelScene graphicContext, ChangeKind context, Vector3 scale, IDisplayTransform parentGroup, ObjectRunSpace proc, PlacementContext overr, AnimationTarget influences)
            {
                // Keeps the previous idle flag and clears the current one. SelectAnimation sets it
                // again only when the idle branch applies, so any other outcome resets the idle
                // timers on the following update.
                bool prevAppliedRandom = appliedRandomIdle;
                appliedRandomIdle = false;

                if (owner.definition != null)
                {
                    // The definition is resolved against the scene on every update, so definition
                    // changes show up at the next update.
                    display.Definition = owner.definition.GetDefinition(graphicContext);
                }
                // This base position may be replaced inside SelectAnimation when path following
                // moves the graphic along X.
                display.MoveTo(owner.center + Offset);
                display.SetParameters(owner.scale, owner.rotation);
                AnimationSelection selection = AnimationSelection.None;
                // An agent that is a population static parent gets no selection. The branch at the
                // bottom then clears any clip that was playing.
                if (!(proc is Agent2 agent && agent.IsAgentPopulationStaticParent))
                {
                    // When an override is given, its A() result is used if it isn't null;
                    // otherwise the passed process is used.
                    ObjectRunSpace procBase = overr == null ? proc : overr.A() ?? proc;
                    selection = SelectAnimation(procBase, influences, prevAppliedRandom, context, scale, currentAnimation);
                }
                if (selection.Animation != null)
                {
                    // Switching to a different clip while the owner has its own animation resets
                    // the clock and starts the new clip at offset zero.
                    if (currentAnimation != selection.Animation && owner.GetAnimation() != null)
                    {
                        animationStartTime = DateTime.MaxValue;
                        selection = new AnimationSelection(selection.Animation, 0);
                    }
                    else if (selection.Animation.IsDefaultIdle() && selection.Animation.LengthInSeconds < context.GetAnimationSeconds())
                    {
                        selection = new AnimationSelection(selection.Animation, 0);
                    }
                    currentAnimation = selection.Animation;
                    display.SetAnimation(selection.Animation.Name, selection.TimeOffset, true);
                }
                else if (currentAnimation != null)
                {
                    display.SetAnimation(null, 0, false);
                    currentAnimation = null;
                    animationStartTime = DateTime.MaxValue;
                }

                // Runs after the animation step on every update. It also drops the owner's
                // decoration entries whose decorator is null.
                owner.ApplyDecorations(display, graphicContext);
            }

            /// <summary>
            /// Chooses a clip in a fixed priority: an explicit clip named by influences, then a
            /// speed-driven moving clip, then a random idle clip for a stationary agent, then the
            /// owner's own animation. The first step that yields a clip suppresses the later ones.
            /// </summary>
            private AnimationSelection SelectAnimation(ObjectRunSpace proc, AnimationTarget influences, bool prevAppliedRandom, ChangeKind context, Vector3 dimensions, AnimationClip previousAnimation)
            {
                double speed = GetSpeed(proc);
                AnimationSelection selection = AnimationSelection.None;
                AnimationSsource movingSource = AnimationSsource.Empty;
                double elapsed = 0;
                AnimationClip primary = null;
                if (owner.definition != null)
                {
                    // An integer in influences.CWZ selects a clip by index. An out-of-range index
                    // is ignored.
                    if (influences.CWZ is int entityType)
                    {
                        if (entityType >= 0 && entityType < owner.definition.HtT.Animations().Length)
                        {
                            primary = owner.definition.HtT.Animations()[entityType];
                        }
                    }
                    // A string in influences.CWz is checked after the integer, so a match here
                    // replaces the integer choice. Name lookup comes first. If it fails and the
                    // text starts with a digit, the text is parsed as an index; for example, "3"
                    // with five clips selects index 3. A text such as "3a" fails to parse, and no
                    // clip is selected.
                    if (influences.CWz is string entityTypeIdOrName)
                    {
                        primary = owner.definition.HtT.FindAnimation(entityTypeIdOrName);
                        if (primary == null && entityTypeIdOrName.Length > 0 && char.IsDigit(entityTypeIdOrName[0]))
                        {
                            if (int.TryParse(entityTypeIdOrName, out int entityTypeId))
                            {
                                if (entityTypeId >= 0 && entityTypeId < owner.definition.HtT.Animations().Length)
                                {
                                    primary = owner.definition.HtT.Animations()[entityTypeId];
                                }
                            }
                        }
                    }
                }

                if (primary != null)
                {
                    // NaN speed fails this test, so a non-agent or a stopped agent plays the clip
                    // by elapsed time.
                    if (speed > 0 && primary.GetDistance() > 0)
                    {
                        movingSource = new AnimationSsource(new PenStyle.AnimationClipSpeed(primary), speed);
                    }
                    else
                    {
                        GetElapsedSeconds(context, out elapsed);
                        selection = new AnimationSelection(primary, elapsed);
                    }
                }

                // Only the Moving and MovingAndIdle actions look for a speed-matched moving clip
                // when no explicit clip was found.
                if (selection.Animation == null && movingSource.Animation == null)
                {
                    if (influences.CwA == DefaultAnimationAction.MovingAndIdle || influences.CwA == DefaultAnimationAction.Moving)
                    {
                        movingSource = FindMovingAnimation(speed);
                    }
                }

                if (selection.Animation == null && movingSource.Animation != null)
                {
                    GetElapsedSeconds(context, out elapsed);
                    selection = AdvanceMovingAnimation(movingSource, elapsed, dimensions, previousAnimation);
                }

                // Idle timing works as follows. When the previous update didn't apply idle, the
                // state is reset: idleEnd is 0 and nextIdleStart is infinite. The else branch then
                // schedules the first clip after a random wait. For example, elapsed 10 with a
                // random value of 0.25 schedules the start at 40. At 40 a clip of length 5 plays
                // until 45. At 45 the next start is scheduled again.
                if (selection.Animation == null && influences.CwA == DefaultAnimationAction.MovingAndIdle)
                {
                    if (!prevAppliedRandom)
                    {
                        // Entering idle for a stationary agent restarts the clock, so the
                        // GetElapsedSeconds call below returns zero.
                        if (speed == 0 && owner.GetDefinition() != null)
                        {
                            animationStartTime = DateTime.MaxValue;
                        }
                        idleAnimation = PickIdleAnimation(speed);
                        idleEnd = 0;
                        nextIdleStart = double.MaxValue;
                        idlePlaying = false;
                    }
                    GetElapsedSeconds(context, out elapsed);
                    if (elapsed >= nextIdleStart)
                    {
                        idleAnimation = PickIdleAnimation(speed);
                        // When no idle clip is available, nextIdleStart stays in the past, so each
                        // later update tries to pick again.
                        if (idleAnimation != null)
                        {
                            idleEnd = elapsed + idleAnimation.LengthInSeconds;
                            idlePlaying = true;
                            nextIdleStart = double.MaxValue;
                            idleStart = elapsed;
                        }
                    }
                    else if (elapsed >= idleEnd)
                    {
                        idlePlaying = false;
                        nextIdleStart = elapsed + random.NextDouble() * MaxIdleDelaySeconds;
                        idleEnd = double.MaxValue;
                    }
                    // Only an exact zero speed applies idle. With NaN speed the flag stays false,
                    // so the idle state is reset on every update and no idle clip is shown.
                    if (speed == 0 && owner.GetDefinition() != null)
                    {
                        appliedRandomIdle = true;
                        if (idleAnimation != null)
                        {
                            // While an idle clip plays, its offset is the time since it started.
                            // Between clips the first frame at offset zero is shown.
                            selection = new AnimationSelection(idleAnimation, idlePlaying ? elapsed - idleStart : 0);
                        }
                    }
                }

                if (selection.Animation == null && owner.GetAnimation() != null)
                {
                    GetElapsedSeconds(context, out elapsed);
                    selection = new AnimationSelection(owner.GetAnimation(), elapsed);
                    // The position wraps within twice the clip length and moves along X by that
                    // time multiplied by the clip's GetDistance(). For example, length 4 gives a
                    // period of 8. Elapsed 19 becomes 11, then 3, and with a distance of 0.5 the
                    // offset is 1.5 along X. A period of zero skips the wrap.
                    if (owner.GetPathFollowing())
                    {
                        double pathTime = elapsed;
                        double period = owner.GetAnimation().LengthInSeconds * 2;
                        while (period > 0 && pathTime > period)
                        {
                            pathTime -= period;
                        }
                        display.MoveTo(owner.center + Offset + Vector3.UNIT_X * (pathTime * owner.GetAnimation().GetDistance()));
                    }
                }

                return selection;
            }

            /// <summary>
            /// Returns seconds since the clock was anchored. An unset start (MaxValue), or a
            /// current time earlier than the start, re-anchors at now, so the result is never
            /// negative.
            /// </summary>
            private void GetElapsedSeconds(ChangeKind context, out double seconds)
            {
                seconds = 0;
                DateTime now = context.AnimationCurrentTime;
                if (now < animationStartTime)
                {
                    animationStartTime = now;
                }
                seconds = (now - animationStartTime).TotalSeconds;
            }

            /// <summary>
            /// Only an Agent2 process has a speed. Every other case yields NaN, which fails every
            /// greater-than and equality test in the callers.
            /// </summary>
            private double GetSpeed(ObjectRunSpace proc)
            {
                if (proc != null)
                {
                    if (proc is Agent2 agent)
                    {
                        return agent.IsReportable().j();
                    }
                }
                return double.NaN;
            }

            /// <summary>
            /// Integrates playback: each call adds the time step divided by source.Speed. For
            /// example, a clip speed of 2 and an agent speed of 1 give Speed 2, so 4 seconds of
            /// time adds 2 seconds of clip. With length scaling, the returned offset is then
            /// divided by dimensions.x, for example 2 seconds at x 2 gives 1. The stored progress
            /// is not scaled, so the scaling doesn't compound.
            /// </summary>
            private AnimationSelection AdvanceMovingAnimation(AnimationSsource source, double time, Vector3 dimensions, AnimationClip prevPrimaryAnimation)
            {
                // A different clip than last time restarts the integration from zero.
                if (prevPrimaryAnimation != source.Animation)
                {
                    lastMovingTime = 0;
                    movingProgress = 0;
                }
                double completionTimeSeconds = movingProgress + (time - lastMovingTime) / source.Speed;
                lastMovingTime = time;
                movingProgress = completionTimeSeconds;
                if (source.UsesLengthScaling)
                {
                    completionTimeSeconds /= dimensions.x;
                }

                return new AnimationSelection(source.Animation, completionTimeSeconds);
            }

            /// <summary>
            /// A moving clip needs a positive speed and a definition. The definition chooses the
            /// clip that matches the speed.
            /// </summary>
            private AnimationSsource FindMovingAnimation(double speed)
            {
                if (speed > 0 && owner.GetDefinition() != null)
                {
                    PenStyle.AnimationClipSpeed candidate = owner.GetDefinition().GetMovingAnimation(speed);
                    if (candidate.Clip != null)
                    {
                        return new AnimationSsource(candidate, speed);
                    }
                }
                return AnimationSsource.Empty;
            }

            /// <summary>
            /// Idle clips apply only when the speed is zero or NaN. They are drawn from the shared
            /// static generator, so the choices depend on the order of calls across all graphics
            /// since the last ResetRandom.
            /// </summary>
            private AnimationClip PickIdleAnimation(double speed)
            {
                if (speed == 0 || double.IsNaN(speed))
                {
                    if (owner.GetDefinition() != null)
                    {
                        return owner.GetDefinition().GetIdleAnimation(random);
                    }
                }
                return null;
            }

            /// <summary>
            /// Removes the geometry through the parent group when one is given, otherwise destroys
            /// it directly. Clearing the field makes a second call do nothing.
            /// </summary>
            public void DestroyGraphics(IDisplayTransform parentGroup)
            {
                if (display != null)
                {
                    if (parentGroup != null)
                    {
                        parentGroup.DestroyChild(display);
                    }
                    else
                    {
                        display.Destroy();
                    }
                    display = null;
                }
            }

            public IEnumerable<IDrawingElement> TopLevelDisplays
            {
                get
                {
                    yield return display;
                }
            }

            public Vector3 Offset { get; set; }

            public IEnumerable<IDisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }

            public IDisplayContainer Source
            {
                get { return owner; }
            }

            public IEnumerable<IMaterial> AppliedMaterials
            {
                get
                {
                    // Decorations without a decorator, or whose material resolves to null without a
                    // provider, are left out.
                    return owner.decorations.Select(o => o.Decorator?.GetMaterial(null)).Where(o => o != null);
                }
            }

            /// <summary>
            /// A chosen clip with its playback offset in seconds. None carries no clip.
            /// </summary>
            private struct AnimationSelection
            {
                public readonly AnimationClip Animation;
                public readonly double TimeOffset;

                public AnimationSelection(AnimationClip animation, double timeOffset)
                {
                    Animation = animation;
                    TimeOffset = timeOffset;
                }

                public static readonly AnimationSelection None = new AnimationSelection(null, 0);
            }

            /// <summary>
            /// A moving clip with the divisor that AdvanceMovingAnimation applies to elapsed time,
            /// and whether the offset is divided by the X scale.
            /// </summary>
            private struct AnimationSsource
            {
                public readonly AnimationClip Animation;
                public readonly double Speed;
                public readonly bool UsesLengthScaling;

                public AnimationSsource(AnimationClip animation, double speed, bool usesLengthScaling)
                {
                    Animation = animation;
                    Speed = speed;
                    UsesLengthScaling = usesLengthScaling;
                }

                public AnimationSsource(PenStyle.AnimationClipSpeed animDef, double speed)
                {
                    this.Animation = animDef.Clip;
                    // The clip's own speed divided by the agent's speed. For example, a clip speed
                    // of 3 and an agent speed of 1.5 give a divisor of 2, so the clip plays at
                    // half the rate of time.
                    this.Speed = animDef.Speed / speed;
                    this.UsesLengthScaling = true;
                }

                public static readonly AnimationSsource Empty = new AnimationSsource(null, 0, false);
            }
        }
        #endregion


        #region Class Members

        private Vector3 center;
        private double rotation;
        private double unscaledWidth;
        private double unscaledLength;
        private double unscaledHeight;
        /// <summary>
        /// One uniform factor applied to all three unscaled sizes. Setting any one dimension
        /// rescales the other two.
        /// </summary>
        private double scale = 1.0;
        /// <summary>
        /// The definition version the cached sizes were read at. The value -1 means no definition.
        /// CacheStateIfNeeded compares it with the definition's current version.
        /// </summary>
        private int definitionVersion = -1;
        private GraphicsContainer container;
        private PenStyle definition;
        private HandleSet handles = null;
        private AnimationClip animation = null;
        private bool followPath = false;
        /// <summary>
        /// A fixed seed, so idle choices repeat after ResetRandom.
        /// </summary>
        private const int RandomSeed = 34512934;
        private bool boundingBoxValid;
        private AxisAlignedBox boundingBox;
        /// <summary>
        /// Pairs of surface index and material. SetMaterial keeps at most one entry per slot.
        /// Entries with a null decorator stay until ApplyDecorations removes them.
        /// </summary>
        private List<SurfaceAddress> decorations = new List<SurfaceAddress>();
        /// <summary>
        /// Static, so it is shared by every rectangle and display.
        /// </summary>
        private static Random random = new Random(RandomSeed);
        #endregion

        /// <summary>
        /// The XML node name.
        /// </summary>
        public const string GeometryElementName = "Geometry";

        /// <summary>
        /// Construction.
        /// </summary>
        /// <param name="center">The center of the geometry.</param>
        /// <param name="scale">The scale of the geometry.</param>
        /// <param name="definition">The geometry definition associated with the geometry.</param>
        /// <param name="container">The container holding the geometry.</param>
        public RectangleGraphic(Vector3 center, double scale, PenStyle definition, GraphicsContainer container)
        {
            this.center = center;
            this.container = container;
            this.definition = definition;
            this.scale = scale;

            // Reads the decorations and sizes from the definition. A null definition gives
            // unscaled sizes of 1.
            CacheVariables();
        }

        #region Static Functions

        /// <summary>
        /// Resets the shared random generator to its fixed seed.
        /// </summary>
        public static void ResetRandom()
        {
            // Replaces the shared generator, so later idle picks and delays repeat the same
            // sequence across all graphics.
            random = new Random(RandomSeed);
        }
        #endregion

        #region Public Instance Properties

        /// <summary>
        /// The geometry defintion associated with the facility geometry.
        /// </summary>
        public PenStyle GetDefinition()
        {
            return this.definition;
        }

        /// <summary>
        /// Sets the geometry definition associated with the facility geometry.
        /// </summary>
        public void SetDefinition(PenStyle value)
        {
            this.definition = value;
            // Rebuilds decorations from the new definition's buffers, which discards materials set
            // through SetMaterial. This happens only when the definition and its buffers are
            // non-null; otherwise the old list is kept.
            CacheVariables();
            Context.NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
        }

        /// <summary>
        /// Update some internally cached variables when something changes in the definition.
        /// </summary>
        private void CacheVariables()
        {
            // Each buffer with a non-null CWB becomes a decoration whose surface id is the buffer
            // index. For example, CWB on buffers 0 and 2 of three gives entries with ids 0 and 2.
            if (definition != null && definition.Buffers != null)
            {
                decorations = new List<SurfaceAddress>();
                for (int index = 0; index < definition.Buffers.Count; index++)
                {
                    if (definition.Buffers[index].CWB != null)
                    {
                        decorations.Add(new SurfaceAddress { SurfaceId = index, Decorator = definition.Buffers[index].CWB });
                    }
                }
            }

            CacheSizes();
        }

        /// <summary>
        /// Check to make sure values are up to date.
        /// </summary>
        private void CacheStateIfNeeded()
        {
            // A version change re-reads sizes and invalidates the box, but leaves decorations
            // alone. With a null definition nothing is checked.
            if (definition != null && definition.GetVersion() != definitionVersion)
            {
                CacheSizes();
                boundingBoxValid = false;
            }
        }

        /// <summary>
        /// Cache values the may change when the animation definition changes.
        /// </summary>
        private void CacheSizes()
        {
            // The definition's size maps x to width, y to height and z to length.
            if (definition != null)
            {
                definitionVersion = definition.GetVersion();
                Vector3 size = definition.GetSize();
                unscaledWidth = size.x;
                unscaledHeight = size.y;
                unscaledLength = size.z;
            }
            else
            {
                definitionVersion = -1;
                unscaledWidth = 1;
                unscaledHeight = 1;
                unscaledLength = 1;
            }
        }

        #region IDisplayContainer interface
        /// <summary>
        /// Hands this graphic to the container's B with RemoveKind.EFX.
        /// </summary>
        public void Delete(ChangeKind c)
        {
            ((ChangeKind)container).B(this, ChangeKind.RemoveKind.EFX);
        }
        #endregion

        /// <summary>
        /// Initialize interaction overlay associated with the rectangle.
        /// </summary>
        private HandleSet HandleOverlay
        {
            get
            {
                // Created on first use and reused, so the handles always refer to this rectangle's
                // current state.
                if (handles == null)
                {
                    handles = new HandleSet(this, HandleSet.RectangleKind.EJY, HandleSet.HandlePlacement.EJy);
                }
                return handles;
            }
        }

        /// <summary>
        /// Interaction Handles for resizing the rectangle.
        /// </summary>
        public List<ILinkNode> Handles
        {
            get
            {
                return this.HandleOverlay.a();
            }
        }

        /// <summary>
        /// The animation action to execute.
        /// </summary>
        public AnimationClip GetAnimation()
        {
            return animation;
        }

        /// <summary>
        /// Sets the animation action to execute.
        /// </summary>
        public void SetAnimation(AnimationClip value)
        {
            animation = value;
            Context.NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
        }

        /// <summary>
        /// Gets whether the animation moves the graphic along its path.
        /// </summary>
        public bool GetPathFollowing()
        {
            return followPath;
        }

        /// <summary>
        /// Sets whether the animation moves the graphic along its path.
        /// </summary>
        public void SetPathFollowing(bool value)
        {
            followPath = value;
        }

        /// <inheritdoc/>
        public IDisplayInstance CreateDisplayInstance(IModelScene graphicsContext, ChangeKind context, DisplayRole edgeDrawStyle, Vector3 offset)
        {
            // Each call makes a separate display with its own clock and idle timers, all reading
            // this graphic's shared state.
            return new RectangleDisplay(this, graphicsContext, context, offset);
        }

        /// <summary>
        /// The box encapsulation the region.
        /// </summary>
        public AxisAlignedBox BoundingBox
        {
            get
            {
                // The version check runs first, so a changed definition invalidates the cached box
                // before it is used.
                CacheStateIfNeeded();
                if (!boundingBoxValid)
                {
                    this.boundingBox = new AxisAlignedBox();

                    // Merges the eight handle points returned by A(0) to A(7) into a fresh box.
                    for (int c = 0; c < 8; ++c)
                    {
                        this.boundingBox.Merge(this.HandleOverlay.A(c));
                    }

                    // Also merges a point one scaled height above the first handle point.
                    this.boundingBox.Merge(this.HandleOverlay.A(0) + new Vector3(0, this.unscaledHeight * this.scale, 0));

                    boundingBoxValid = true;
                }

                return this.boundingBox;
            }
        }

        /// <summary>
        /// Shift all data associated with the graphic by an arbitrary amount.
        /// </summary>
        /// <param name="off">The offset value to add.</param>
        public void Offset(Vector3 off, SymbolAlignment _)
        {
            // Moves the center, invalidates the box, and notifies through the container, unlike
            // the Center setter, which doesn't notify.
            center += off;
            boundingBoxValid = false;
            ((ChangeKind)container).NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The anchor location of the facility within the facility view
        /// </summary>
        public Vector3 Position
        {
            get { return center; }
        }

        /// <summary>
        /// Size in the Y axis.
        /// </summary>
        public double GetScaledHeight()
        {
            CacheStateIfNeeded();
            return this.unscaledHeight * this.scale;
        }

        /// <summary>
        /// Sets the size in the Y axis.
        /// </summary>
        public void SetScaledHeight(double value)
        {
            CacheStateIfNeeded();
            // Non-positive values are ignored. The height sets the uniform scale: unscaled height
            // 2 and width 4, set to height 3, give scale 1.5 and width 6.
            if (value > 0)
            {
                this.scale = value / this.unscaledHeight;
                this.boundingBoxValid = false;
            }
        }

        /// <summary>
        /// Animation scaling factor.
        /// </summary>
        public double GetScale()
        {
            return scale;
        }

        /// <summary>
        /// Sets the animation scaling factor.
        /// </summary>
        public void SetScale(double value)
        {
            // Takes any value and sends no change notification.
            this.scale = value;
            this.boundingBoxValid = false;
        }

        /// <summary>
        /// Size in the X axis.
        /// </summary>
        public double Width
        {
            get
            {
                CacheStateIfNeeded();
                return this.unscaledWidth * this.scale;
            }
            set
            {
                CacheStateIfNeeded();
                if (value > 0)
                {
                    // Same rule as SetScaledHeight, measured against the unscaled width.
                    this.scale = value / this.unscaledWidth;
                    this.boundingBoxValid = false;
                }
            }
        }

        /// <summary>
        /// Size in the Z axis.
        /// </summary>
        public double Length
        {
            get
            {
                CacheStateIfNeeded();
                return this.unscaledLength * this.scale;
            }
            set
            {
                CacheStateIfNeeded();
                if (value > 0)
                {
                    // Same rule, measured against the unscaled length.
                    this.scale = value / this.unscaledLength;
                    this.boundingBoxValid = false;
                }
            }
        }

        /// <summary>
        /// The geometry center point.
        /// </summary>
        public Vector3 Center
        {
            get { return center; }
            set
            {
                this.center = value;
                this.boundingBoxValid = false;
            }
        }

        /// <summary>
        /// The rectangle rotation.
        /// </summary>
        public double RectangleRotation
        {
            get { return rotation; }
            set
            {
                this.rotation = value;
                this.boundingBoxValid = false;
            }
        }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        public double Rotation
        {
            get => RectangleRotation;
            set
            {
                // Unlike RectangleRotation, this setter notifies the container when one is set.
                RectangleRotation = value;
                if (container != null)
                {
                    ((ChangeKind)container).NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
                }
            }
        }

        /// <summary>
        /// Gets the associated context.
        /// </summary>
        public ChangeKind Context
        {
            get
            {
                return container;
            }
        }

        /// <summary>
        /// Gets the Dorvetec Interaction interface.
        /// </summary>
        public IDisplayContainer InteractionObject
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region Public Instance Functions

        /// <summary>
        /// Sets the material for the shape object.
        /// </summary>
        /// <param name="selectedFacilityObjects">The set of selected facility visual objects, including the shape data object.</param>
        /// <param name="materialSlot">The material slot of the data object.</param>
        /// <param name="material">The material.</param>
        /// <returns>The previous material of the slot.</returns>
        public ObjectHandle? SetMaterial(IList<IDisplayContainer> selectedFacilityObjects, int materialSlot, ObjectHandle material)
        {
            // Any entry for the slot is removed, and the new one is appended at the end of the
            // list. The previous decorator is returned, or null when the slot was empty. The
            // handle is cast to MaterialBase.
            var index = decorations.FindIndex(o => o.SurfaceId == materialSlot);

            MaterialBase prev = null;
            if (index != -1)
            {
                prev = decorations[index].Decorator;
                decorations.RemoveAt(index);
            }

            decorations.Add(new SurfaceAddress { SurfaceId = materialSlot, Decorator = (MaterialBase)material });

            ((ChangeKind)container).NotifyChanged(this, ChangeKind.ObjectChangeKind.EfD, true);
            return (ObjectHandle)prev;
        }

        /// <summary>
        /// Applies the decoration materials to the graphic and drops decorations without a material.
        /// </summary>
        /// <param name="graphic">The graphic to update.</param>
        /// <param name="graphicContext">The graphic context.</param>
        protected void ApplyDecorations(IDrawingElement graphic, IModelScene graphicContext)
        {
            // Materials are assigned only when the graphic accepts them. A null decorator sends a
            // null material for its slot.
            if (graphic is IMaterialAssigner pMesh)
            {
                foreach (SurfaceAddress data in decorations)
                {
                    pMesh.SetMaterial(null, data.SurfaceId, data.Decorator != null ? data.Decorator.GetMaterial(graphicContext.MaterialProvider) : null);
                }
            }

            // Entries with a null decorator are removed after being applied, so a cleared slot is
            // sent to a display once. The removal runs even when the graphic accepts no materials.
            decorations.RemoveAll(o => o.Decorator == null);
        }

        internal MaterialBase FindDecoration(int materialSlot)
        {
            // Returns the first entry for the slot, or null.
            var index = decorations.FindIndex(o => o.SurfaceId == materialSlot);

            if (index != -1)
            {
                return decorations[index].Decorator;
            }

            return null;
        }

        public string GetGridObjectClassName()
        {
            return BitmapFactory.V();
        }

        public string GetGridObjectDescription()
        {
            return BitmapFactory.u();
        }

        public string GetGridObjectInstanceName()
        {
            return null;
        }

        public GridItemList GetGridPropertyItemList(GridItemList propertyItems, PropertyGridContext context)
        {
            var category = propertyItems.AddCategory(ResourceStrings.cS());
            // The grid edits go through Width, SetScaledHeight and Length. Non-positive input is
            // therefore ignored, and each edit rescales all three dimensions.
            propertyItems.Add(new PropertyGridItem(BitmapFactory.bl(), category, Width, Width, PropertyGridFeel.none, BitmapFactory.bM(), new GridPropertyBase<double>(() => Width, o => Width = o)));
            propertyItems.Add(new PropertyGridItem(BitmapFactory.az(), category, GetScaledHeight(), GetScaledHeight(), PropertyGridFeel.none, BitmapFactory.BA(), new GridPropertyBase<double>(() => GetScaledHeight(), o => SetScaledHeight(o))));
            propertyItems.Add(new PropertyGridItem(BitmapFactory.BC(), category, Length, Length, PropertyGridFeel.none, BitmapFactory.Bc(), new GridPropertyBase<double>(() => Length, o => Length = o)));
            return propertyItems;
        }
        #endregion

        #region XML persistence

        /// <summary>
        /// Write this diagram object out to XML.
        /// </summary>
        /// <param name="xtr">The XML writer.</param>
        /// <param name="context">The write context.</param>
        public void WriteToXml(XmlWriter xtr, ModelWriter context)
        {
            // Writes the center and the rotation and scale attributes, then the definition, then a
            // Decorations element. The Decorations element appears only when the list is
            // non-empty.
            xtr.WriteStartElement(GeometryElementName);

            XmlHelper.a(xtr, "Center", GeometryConverter.FormatVector(Center));
            XmlHelper.A(xtr, "Rotation", Rotation, 0.0);
            XmlHelper.A(xtr, "Scale", GetScale(), 0.0);
            string modelName = null;
            // When the container is an ObjectSelectionHost with a selected object, that object's
            // name is passed to the definition writer.
            if (container != null && container is ObjectSelectionHost host)
            {
                if (host.GetSelectedObject() != null)
                {
                    modelName = host.GetSelectedObject().Name;
                }
            }
            if (definition != null)
            {
                definition.Write(xtr, context, modelName);
            }

            if (decorations != null && decorations.Count > 0)
            {
                xtr.WriteStartElement("Decorations");
                foreach (SurfaceAddress material in decorations)
                {
                    material.WriteXml(xtr, context, (ChangeKind) container);
                }

                xtr.WriteEndElement();
            }

            xtr.WriteEndElement();
        }

        /// <summary>
        /// Read from file.
        /// </summary>
        /// <param name="xtr"> the XML reader.</param>
        /// <param name="context"> the context.</param>
        public void ReadFromXml(XmlReader xtr, ModelReader context)
        {
            XmlHelper.A(xtr, GeometryElementName,
                _ =>
                {
                    // The center goes through the property, which invalidates the box. Rotation
                    // and scale are written directly to their fields.
                    string center = xtr.GetAttribute("Center");
                    if (!string.IsNullOrEmpty(center))
                    {
                        this.Center = GeometryConverter.ParseVector(center);
                    }

                    XmlHelper.A(xtr, "Rotation", o => this.rotation = o);
                    XmlHelper.A(xtr, "Scale", o => this.scale = o);
                },
                name =>
                {
                    // A child element that reads as a definition replaces the current one and
                    // rebuilds decorations from its buffers. A Decorations element read after it
                    // overrides those entries, while one read before it is discarded when the new
                    // definition has buffers.
                    PenStyle geo = PenStyle.Read(xtr, context);
                    if (geo != null)
                    {
                        definition = geo;
                        CacheVariables();
                        return true;
                    }

                    if (XmlHelper.A(xtr, "Decorations", null, reader =>
                        SurfaceAddress.ReadXml(reader,
                            context,
                            () => container,
                            p =>
                            {
                                // A read decoration replaces an existing entry that matches its
                                // subparts and surface id; otherwise it is appended.
                                int index = decorations.FindIndex(o =>
                                {
                                    return o.MatchesSubparts(p.Subparts, p.SurfaceId);
                                }
                                );
                                if (index != -1)
                                {
                                    decorations[index] = p;
                                }
                                else
                                {
                                    decorations.Add(p);
                                }
                            })))
                    {
                        return true;
                    }
                    else
                    {
                        // Returns false for a child that is neither a definition nor Decorations.
                        return false;
                    }
                });
            // The box is rebuilt on next access. Sizes are refreshed through CacheVariables or the
            // version check.
            boundingBoxValid = false;
        }

        /// <summary>
        /// Gets the byte count.
        /// </summary>
        public int ByteCount
        {
            get
            {
                // The sum of the definition's buffer byte counts and the byte counts of the
                // decorators that are present.
                int byteCount = 0;
                if (definition != null && definition.Buffers != null)
                {
                    definition.Buffers.ForEach(o => byteCount += o.ByteCount);
                }

                if (decorations != null)
                {
                    foreach (SurfaceAddress d in decorations)
                    {
                        // Entries with a null decorator are skipped here. ApplyDecorations removes
                        // such entries only when it runs.
                        if (d.Decorator != null)
                        {
                            byteCount += d.Decorator.ByteCount;
                        }
                    }
                }

                return byteCount;
            }
        }

        public bool IsOwnedBy(PropertyGridContext pc)
        {
            return container.IsAssociatedWith(pc);
        }

        /// <summary>
        /// False when there is no definition.
        /// </summary>
        public bool IsAnimated => definition?.HasAnimation() ?? false;

        #endregion
    }
}
