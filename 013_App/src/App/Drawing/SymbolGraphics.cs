/*
 * Draws a model object as a static symbol, with an optional label, an instance indicator bitmap
 * label and, in one display role, a flow-material ellipse. The base constructor calls
 * CreateAdditionalGraphics, which builds the label and symbol through RebuildStaticSymbol, and
 * then calls UpdateGraphics once with IsInitializing set. UpdateGraphics takes one of two paths.
 * With no run space and a static animation kind, it clears run data and follows the model's own
 * symbol. Otherwise it asks the model for a per-run-space symbol and scale, and may attach a
 * PopulationTracker. Both paths share _symbol, _static_geometry, _hsd and CurrentScale, then
 * refresh the indicator and let the base place the group.
 */
using Presentation;
using System;
using System.Collections.Generic;
using System.Linq;
using App.ModelHelper;
using AgentPopulations;
using Displays;
using App.Facility;
using AgentModel;
using App.Adapters;
using App.Expressions;
using App.Tokens;
using StaticSymbolDefinition = App.Drawing.IStaticSymbol;


namespace App.Drawing
{
    /// <summary>
    /// This class is the base class for objects which are placed on a flow network and which create static
    /// symbol graphics.  This class encapsulates the base behavior: label, static symbol, and possible indicator graphics.
    /// </summary>
    class SymbolGraphics : EntityGraphics, IDisposable
    {
        /// <summary>
        /// Everything goes to the base constructor, which already calls the overrides below before
        /// any constructor body here would run.
        /// </summary>
        public SymbolGraphics(ChartSettings object_record_in, IModelScene view_node, ChangeKind process_view_context, DisplayRole p2, AldaLix.Vector3 offset,
        bool draw_graphics = true) : base(object_record_in, view_node, process_view_context, p2, offset, draw_graphics)
        { }
        /// <summary>
        /// Last scale applied to Group; new scales are compared with it so SetScale runs only on
        /// change. Field initializers run before the base constructor, so this is UNIT_SCALE when
        /// the base triggers the first update.
        /// </summary>
        protected AldaLix.Vector3 CurrentScale = AldaLix.Vector3.UNIT_SCALE;
        /// <summary>
        /// Runs only when the base was asked to draw graphics. Both user-data strings are cleared
        /// so the first UpdateIndicator starts from an empty state.
        /// </summary>
        protected override void CreateAdditionalGraphics(IModelScene view_node, ChangeKind process_view_context)
        {
            if (UseLabel)
            {
                // The overridable factory may return null; a null label is simply skipped here and
                // in the base update.
                Label = CreateInitialLabel(view_node);
                if (Label != null)
                {
                    Group?.Add(Label);
                    Label.SetParameters(ModelObject.Cm().InstanceName);
                }
            }

            // _symbol must be set before RebuildStaticSymbol, which builds geometry only from this
            // field.
            _symbol = GetInitialStaticSymbol(process_view_context);
            _symbolEmbellishUserData = null;
            _symbolDefUserData = null;
            this.RebuildStaticSymbol(view_node, process_view_context);
        }

        /// <summary>
        /// Hook for subclasses; the default lets the scene create a plain label.
        /// </summary>
        protected virtual ITextBounds CreateInitialLabel(IModelScene view_node)
        {
            return view_node.CreateLabel();
        }
        /// <summary>
        /// Default takes the model object's own symbol; subclasses may pick another from the
        /// context.
        /// </summary>
        protected virtual StaticSymbolDefinition GetInitialStaticSymbol(ChangeKind context)
        {
            return ModelObject.gDq;
        }

        /// <summary>
        /// Joins the two user-data strings with a newline when both exist, so "A" and "B" give "A"
        /// + NewLine + "B"; one string is used alone. With no text the indicator is removed from
        /// Group and dropped. With text it is created once and afterwards only has its parameters
        /// reset. view_node is used only to create it.
        /// </summary>
        private void UpdateIndicator(IModelScene view_node)
        {
            _combined_userData = null;
            if (_symbolEmbellishUserData != null && _symbolDefUserData != null)
            {
                _combined_userData = string.Join(Environment.NewLine, new string[2] { _symbolEmbellishUserData, _symbolDefUserData });
            }
            else if (_symbolEmbellishUserData != null)
            {
                _combined_userData = _symbolEmbellishUserData;
            }
            else if (_symbolDefUserData != null)
            {
                _combined_userData = _symbolDefUserData;
            }
            if (_combined_userData == null)
            {
                if (_indicator != null && Group != null)
                {
                    Group.DestroyChild(_indicator);
                }
                _indicator = null;
            }
            else if (_indicator == null)
            {
                _indicator = view_node.CreateIndicator();
                _indicator.SetParameters(_instancesImage, _combined_userData);
                if (Group != null)
                {
                    Group.Add(_indicator);
                }
            }
            else
            {
                _indicator.SetParameters(_instancesImage, _combined_userData);
            }
        }

        /// <summary>
        /// Decides both whether symbol displays are added to Group and whether Group is passed as
        /// the parent when old geometry is destroyed.
        /// </summary>
        protected virtual bool PutStaticSymbolInGroup { get { return true; } }
        /// <summary>
        /// Null by default, which makes SymbolDataAdapter treat the layout as non-proxy at unit
        /// scale.
        /// </summary>
        protected virtual List<AldaLix.Vector3> LayoutVertices { get { return null; } }
        protected virtual IPositionedObject LinearSourceObject { get { return null; } }
        /// <summary>
        /// When _symbol is null, _static_geometry and _hsd stay null but the previous geometry is
        /// still destroyed.
        /// </summary>
        private void RebuildStaticSymbol(IModelScene host, ChangeKind context)
        {
            // store old symbol
            IDisplayInstance old_op = _static_geometry;
            _static_geometry = null;
            _hsd = null;

            // create new geometry


            if (_symbol != null)
                {
                // A fresh adapter is made on every rebuild at unit scale; the run-space path later
                // calls SetLayout again with CurrentScale.
                _hsd = new SymbolDataAdapter(ModelObject, _symbol);
                _hsd.SetLayout(LayoutVertices, AldaLix.Vector3.UNIT_SCALE);

                _static_geometry = _symbol.A(_hsd, host, context, DisplayRole.Secondary, AldaLix.Vector3.ZERO, LinearSourceObject);
                    
                // add new one to the group
                if (PutStaticSymbolInGroup)
                {
                    foreach (var v in _static_geometry.TopLevelDisplays)
                    {
                        Group?.Add(v);
                    }
                    if (ModelObject.Context == context)
                    {
                        // Layer visibility is synced only when the model lives in the same context
                        // that is being drawn.
                        Group?.SetUserLayerVisible(context.IsOnVisibleLayer(ModelObject));
                    }
                }
                        
            }

            // delete old one after new one, so don't need to redefine all references

            if (old_op != null)
            {
                // The Group argument mirrors how the geometry was attached, so the group can
                // detach what it owns.
                old_op.DestroyGraphics(PutStaticSymbolInGroup ? this.Group : null);
                    }


        }
        /// <summary>
        /// One bitmap shared by all instances and used as the image of every instance indicator.
        /// </summary>
        private static System.Drawing.Bitmap _instancesImage = BitmapFactory.cC();
        /// <summary>
        /// class to help the static symbol embellish the network with instance numbers etc.
        /// </summary>
        private class SymbolDataAdapter : StaticSymbolDefinition.ISymbolLayout
        {
            /// <summary>
            /// Hands the symbol's data to the symbol's own creation call; nearly every member
            /// forwards to the wrapped symbol.
            /// </summary>
            public SymbolDataAdapter(ChartSettings object_record, StaticSymbolDefinition sy)
            {
                _entity = object_record;
                _symbol = sy;
            }

            /// <summary>
            /// A null vertex list forces unit scale and non-proxy mode and ignores s_prime, so
            /// SetLayout(null, (2,2,2)) still yields UNIT_SCALE. A non-null list keeps s_prime and
            /// turns proxy mode on.
            /// </summary>
            public void SetLayout(System.Collections.Generic.List<AldaLix.Vector3> proxy_network_coordinates, AldaLix.Vector3 s_prime)
            {
                _proxyNetworkCoordinates = proxy_network_coordinates;
                if (_proxyNetworkCoordinates == null)
                {

                    _networkScale = AldaLix.Vector3.UNIT_SCALE;
                    _isProxyNetwork = false;
                    return;
                }
                _networkScale = s_prime;
                _isProxyNetwork = true;
            }

            protected readonly StaticSymbolDefinition _symbol;

            public AldaLix.Vector3 Location
            {
                get
                {
                    return _symbol.Bs();
                }
            }

            public System.Collections.Generic.List<AldaLix.Vector3> Vertices
            {
                get
                {
                    return _proxyNetworkCoordinates;
                }
            }

            public IDisplayContainer NotifyObject
            {
                get
                {
                    // Falls back to the symbol itself when it has no separate notify object.
                    return _symbol.HzM ?? this._symbol;
                }
            }
            public AldaLix.Vector3 RotationDirection
            {
                get
                {
                    return _symbol.bG();
                }
            }
            public AldaLix.Quaternion RotationOrientation
            {
                get
                {
                    return _symbol.bf();
                }
            }

            /// <summary>
            /// True only after SetLayout received a non-null vertex list.
            /// </summary>
            public bool UseLocalParameters
            {
                get
                {
                    return _isProxyNetwork;
                }
            }

            public bool IsAnimated
            {
                get
                {
                    return _symbol.IsAnimated;
                }
            }

            public IEnumerable<SurfaceAddress> SurfaceMaterials
            {
                get
                {
                    return _symbol.bk();
                }
            }

            public SymbolDefinition SymbolData
            {
                get
                {
                    return _symbol.Hzm;
                }
            }

            /// <summary>
            /// The symbol's own scale multiplied by the network scale; outside proxy mode the
            /// network scale is UNIT_SCALE.
            /// </summary>
            public AldaLix.Vector3 SymbolScale
            {
                get
                {
                    return _symbol.BT() * _networkScale;
                }
            }

            public void UpdateMaterials(IDisplayStaticFormation graphic, IModelScene host_ref, IDisplayInstance graph_op)
            {
               
                _symbol.A(graphic, host_ref, graph_op);
            }


            #region Data for Instance Indicators
            protected readonly ChartSettings _entity;
            protected System.Collections.Generic.List<AldaLix.Vector3> _proxyNetworkCoordinates;
            protected bool _isProxyNetwork = false;		// indicator of the presence of a path network "object" to follow.

            private AldaLix.Vector3 _networkScale = AldaLix.Vector3.UNIT_SCALE;
            #endregion

        }

        /// <summary>
        /// Same role test the base uses for the breakpoint indicator.
        /// </summary>
        protected virtual bool UseFlowMaterialEllipse { get { return ViewMode == DisplayRole.CWw; } }

        /// <summary>
        /// The static path is taken only when run_space is null and animation is Static; every
        /// other combination takes the run path. Both paths end in UpdateIndicator and the base
        /// update, so the indicator and label see the data gathered here.
        /// </summary>
        public override void UpdateGraphics(DisplayGroupKind animation, IModelScene host, ChangeKind context, AldaLix.Vector3 scale, IDisplayTransform parent, ObjectRunSpace run_space,
             PlacementContext sim_state)
        {
            // The ellipse is created or destroyed to follow the model's show-flow-shape setting on
            // every update.
            if (UseFlowMaterialEllipse)
            {
                if (ModelObject.GetShowFlowShape() && (_flowMaterialEllipse == null))
                {
                    _flowMaterialEllipse = host.CreateEllipse();
                    _flowMaterialEllipse.Object = new EllipseMaterialSink(ModelObject);
                }
                else if (!ModelObject.GetShowFlowShape() && (_flowMaterialEllipse != null))
                {
                    _flowMaterialEllipse.Destroy();
                    _flowMaterialEllipse = null;
                }
                if (_flowMaterialEllipse != null)
                {
                    // Placed at the same anchor plus Offset that the base uses for Group.
                    _flowMaterialEllipse.MoveTo(GeometryConverter.FromEqVector(this.GetAnchorLocation(animation, run_space)) + Offset);
                    // The first two arguments are length and width times 1.5, and the fifth is 5%
                    // of the smaller size: length 4 and width 2 give 6, 3 and 0.1.
                    var ellipse_size = Math.Min(ModelObject.Cm().GetSizeState().GetLength(), ModelObject.Cm().GetSizeState().GetWidth());
                    _flowMaterialEllipse.SetParameters(ModelObject.Cm().GetSizeState().GetLength() * _flowMaterialEllipseScale, ModelObject.Cm().GetSizeState().GetWidth() * _flowMaterialEllipseScale,
                        System.UInt32.MaxValue, (double)0.0, ellipse_size * 0.05, EvlaRex.LineStyle.Solid, System.UInt32.MinValue, (double)0.0,
                        true);
                    // Material is set only when the ellipse accepts one and the model has a flow
                    // material; a null material clears it.
                    var flow_mat_dis = _flowMaterialEllipse as IMaterialAssigner;
                    if (flow_mat_dis != null && ModelObject.FlowMaterial != null)
                    {
                        if (ModelObject.FlowMaterial.Material != null)
                        {
                            flow_mat_dis.SetMaterial(null, 0, ModelObject.FlowMaterial.Material.GetMaterial(host.MaterialProvider));
                        }
                        else
                        {
                            flow_mat_dis.SetMaterial(null, 0, null);
                        }
                    }
                }
            }

            // Make sure entity surface material is up-to-date
            ModelObject.RefreshSymbol();
            // Refreshed on both paths, so symbol-definition text always reaches the indicator.
            _symbolDefUserData = ModelObject.Cm().cA();
            // Clearing _hasExtras together with the tracker lets the run path try to create a
            // tracker again later.
            if (run_space == null && animation == DisplayGroupKind.Static)
            {
                _instanceCount = -1;
                if (_extra != null)
                {
                    _extra.Dispose();
                    _extra = null;
                }
                _hasExtras = false;
                _symbolEmbellishUserData = null;
                // Rebuilds only when the model's symbol reference has changed, which avoids
                // recreating geometry on every static update.
                if (ModelObject.gDq != _symbol)
                {
                    _symbol = ModelObject.gDq;
                    this.RebuildStaticSymbol(host, context);
                }
                if (ModelObject.gDq != null)
                {
                    // Orients the group upright along the symbol's direction.
                    Group?.SetDirection(AldaLix.Quaternion.UprightOrientationFromDirection(ModelObject.gDq.bG()));
                }
                // flow material mode should adjust scale:
                AldaLix.Vector3 s_prime = ModelObject.gDq?.a(
                    ModelObject.Cm().GetSizeState().GetLength(), ModelObject.Cm().GetSizeState().GetWidth(), ModelObject.Cm().GetSizeState().GetHeight()) ?? CurrentScale;
                // With no symbol the fallback is CurrentScale itself, so nothing is rescaled.
                if (CurrentScale != s_prime)
                {
                    Group?.SetScale(s_prime);
                    CurrentScale = s_prime;
                }
                // Skipped during the constructor's update, where RebuildStaticSymbol has just
                // built the geometry.
                if (!IsInitializing)
                {
                    _static_geometry?.UpdateGraphics(animation, host, context,
                    scale,
                    Group, run_space, sim_state);
                }
            }

            else
            {
                // Run path: the base maps the incoming run space to this element's own run space,
                // or null.
                var run_space2 = GetRunSpace(run_space);
                var myContextSwitch = false;
                // _hasExtras makes the tracker lookup happen once per run, even when no tracker is
                // created.
                if ((this._extra == null) && !_hasExtras)
                {
                    var linearSource = ((FacilityModel)ModelObject.Cm().definition).GetPrimaryContext() as ObjectView;
                    if (linearSource != null)
                    {
                        // A tracker is made only when the primary context is an ObjectView holding
                        // an external-view option that is turned on, there is a run space, and the
                        // drawing context is an ObjectView.
                        if (linearSource.ExistingObjects.OfType<IExternalViewOption>().Where(m => m.UseInExternalView).Any())
                        {
                            if (run_space2 != null)
                            {
                                ObjectView externalViewEntity = context as ObjectView;
                                if (externalViewEntity != null)
                                {
                                    _extra = new PopulationTracker(run_space2, externalViewEntity);
                                    // True only on the call that created the tracker, so
                                    // RefreshAll runs once.
                                    myContextSwitch = true;
                                }

                            }
                        }
                    }
                    _hasExtras = true;
                }
                if (_extra != null)
                {

                    if (this._symbol != null)
                    {
                        // Calls this class's GetGroup, which hides the base one and returns the
                        // negated symbol center as an offset instead of the group.
                        AldaLix.Vector3 offset_vector = this.GetGroup();
                        if (sim_state != null)
                        {
                            _extra.PlaceMembers(sim_state, offset_vector, this.Group);
                        }
                        if (myContextSwitch)
                        {
                            _extra.RefreshAll();
                        }
                    }
                }

                // With no run space the default result is kept, and its embellish text still feeds
                // the indicator.
                SymbolLookupResult result = SymbolLookupResult.Cuz;
                ObjectRunSpace ent = run_space2;
                if (ent != null)
                {
                    // The previous _instanceCount goes in, and the value from IsReportable is
                    // stored for the next call.
                    result = ModelObject.FindSymbol(ent, GetParentRunSpace(run_space), this._instanceCount);
                    // Rebuilds only for a non-null symbol that differs from the current one.
                    if ((result.Cuy != null) && (result.Cuy != this._symbol))
                    {
                        _symbol = result.Cuy;
                        this.RebuildStaticSymbol(host, context);
                    }
                    _instanceCount = ent.IsReportable();
                }
                // Breakpoint run spaces orient the group from their own direction instead of the
                // symbol's.
                if (ent as BreakpointRunSpace != null)
                {
                    Group?.SetDirection(AldaLix.Quaternion.UprightOrientationFromDirection(ent.OrientationDirection.D()));
                }

                _symbolEmbellishUserData = result.CuZ;

                if (this._symbol != null && Group != null && ent != null)
                {
                    // flow material mode should adjust scale:
                    AldaLix.Vector3 s_prime = _symbol.a(ent.GetMaximumSize(), ent.GetMinimumSize(), ent.GetNominalSize()) / scale;
                    // The scale from run-space sizes is divided by the incoming scale before
                    // comparison, so a parent scale is not applied twice.
                    if (s_prime != CurrentScale)
                    {
                        Group.SetScale(s_prime);
                        CurrentScale = s_prime;
                    }
                }

                // Only Agent2 run spaces fold CurrentScale back into the scale passed to the
                // geometry.
                AldaLix.Vector3 scale_prime = scale;
                if (ent is Agent2)
                {
                    scale_prime = scale * CurrentScale;
                }
                // The layout is refreshed with CurrentScale first so that SymbolScale reflects the
                // latest scale.
                if (!IsInitializing && _static_geometry != null && ent != null && sim_state != null)
                {
                    _hsd?.SetLayout(LayoutVertices, CurrentScale);
                    var cous = _static_geometry as IDisplayUpdater;
                    // Animated models use the updater interface, which also receives the model's
                    // animation target for this run space.
                    if (cous != null && ModelObject.IsAnimated())
                    {
                        AnimationTarget other_geometry = ModelObject.A(ent, GetParentRunSpace(run_space));
                        cous.UpdateGraphics(animation, host, context,
                        scale_prime,
                        Group, ent, sim_state, other_geometry);
                    }
                    else
                    {
                        _static_geometry.UpdateGraphics(animation, host, context,
                        scale_prime,
                        Group, ent, sim_state);
                    }
                }
            }

            // update the instance indicator; have to let label and graphics (if any created) set up
            this.UpdateIndicator(host);

            // The base then updates label text, the breakpoint indicator and the group position.
            base.UpdateGraphics(animation, host, context, scale, parent, run_space, sim_state);
        }
        /// <summary>
        /// Uses the negated center of the look symbol if there is one, else that of the symbol
        /// data, else zero. A model without its own symbol always uses the symbol data center, so a
        /// center of (1,2,0) gives (-1,-2,0).
        /// </summary>
        internal new AldaLix.Vector3 GetGroup()
        {
            var _symbol_angle = ModelObject.CurrentLookSymbol != null
                ? -ModelObject.CurrentLookSymbol.GetCenter()
                : -this._symbol?.Hzm?.GetCenter() ?? AldaLix.Vector3.ZERO;
            if (!ModelObject.HasOwnSymbol())
            {
                if (_symbol != null)
                    if (_symbol.Hzm != null)
                        _symbol_angle = -_symbol.Hzm.GetCenter();
            }
            return _symbol_angle;
        }

        public override void DestroyGraphics(IDisplayTransform parent)
        {
            // destroy the static symbol (unless its destination is the group; then the group takes care of it)
            if (_static_geometry != null)
            {
                // The static geometry is destroyed here before the base destroys Group itself.
                _static_geometry.DestroyGraphics(PutStaticSymbolInGroup ? this.Group : null);
                _static_geometry = null;
            }

            if (_flowMaterialEllipse != null)
            {
                if (parent != null)
                {
                    // Removed through the parent when one is given, otherwise destroyed directly.
                    parent.DestroyChild(_flowMaterialEllipse);
                }
                else
                {
                    _flowMaterialEllipse.Destroy();
                }
                _flowMaterialEllipse = null;
            }
            _indicator = null;			// all others destroyed by base class

            // The base removes Group and clears the Label and BreakpointIndicator references. The
            // tracker is not released here; only Dispose or the static path does that.
            base.DestroyGraphics(parent);
        }
        /// <summary>
        /// Exposes only the static symbol geometry as a child, or nothing when there is no symbol.
        /// </summary>
        public override IEnumerable<IDisplayInstance> ChildGraphics
        {
            get
            {
                if (_static_geometry != null)
                {
                    yield return _static_geometry;
                }
            }
        }

        /// <summary>
        /// Set as the ellipse's object so material changes on the ellipse land in the model's flow
        /// material. Its position is fixed at zero and Offset is ignored.
        /// </summary>
        private class EllipseMaterialSink : IPositionedObject, IMaterialSetter
        {
            private readonly ChartSettings _entityRef;
            public EllipseMaterialSink(ChartSettings object_record)
            {
                _entityRef = object_record;
            }

            public void Offset(AldaLix.Vector3 newOffset, SymbolAlignment adjustment)
            {
            }

            public AldaLix.Vector3 Position
            {
                get
                {
                    return AldaLix.Vector3.ZERO;
                }
            }

            /// <summary>
            /// Returns the previous material and intensity so the caller can restore them; returns
            /// null when the model has no flow material.
            /// </summary>
            public Nullable<ObjectHandle> SetMaterial(System.Collections.Generic.IList<IDisplayContainer> graphicPath, int startIndex, ObjectHandle value)
            {
                if (_entityRef.FlowMaterial != null)
                {
                    // Captured before the overwrite so the returned handle holds the old state.
                    bool old_intensity = _entityRef.FlowMaterial.IsIntensified();
                    MaterialBase old_c = _entityRef.FlowMaterial.Material;
                    _entityRef.FlowMaterial.Material = value.Material;
                    if (value.Tag != null)
                    {
                        // Intensity changes only when the handle carries a tag.
                        _entityRef.FlowMaterial.SetIntensified((bool)value.Tag);
                    }
                    ((ChangeKind)_entityRef.gDN).NotifyChanged(_entityRef, ChangeKind.ObjectChangeKind.EfD, true);
                    return new Nullable<ObjectHandle>(new ObjectHandle(old_c, old_intensity)); ;
                }

                return null;
            }
        }

        // if indicator type was created, then here is the current class instance number
        private int _instanceCount = -1;

        /// <summary>
        /// Current symbol geometry built by RebuildStaticSymbol; null when there is no symbol.
        /// </summary>
        private IDisplayInstance _static_geometry;
        private StaticSymbolDefinition _symbol;
        /// <summary>
        /// Adapter behind _static_geometry; replaced on each rebuild and null when there is no
        /// symbol.
        /// </summary>
        private SymbolDataAdapter _hsd;
        /// <summary>
        /// Text from the symbol definition, refreshed on every update.
        /// </summary>
        private string _symbolDefUserData;
        /// <summary>
        /// Text from the run-space symbol lookup; cleared on the static path.
        /// </summary>
        private string _symbolEmbellishUserData;
        private string _combined_userData;
        private IBitmapLabel _indicator;
        /// <summary>
        /// Tracker for run data; created at most once per run and disposed on the static path or in
        /// Dispose.
        /// </summary>
        private PopulationTracker _extra;
        private bool _hasExtras;
        private ILineConfig _flowMaterialEllipse;
        /// <summary>
        /// Ellipse size relative to the object's length and width.
        /// </summary>
        const double _flowMaterialEllipseScale = 1.5;
        /// <summary>
        /// Releases only the tracker; graphics are released through DestroyGraphics.
        /// </summary>
        public void Dispose()
        {
            ReleaseFlow(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Subclasses may override to release more; nothing is done when disposing is false.
        /// </summary>
        protected virtual void ReleaseFlow(bool disposing)
        {
            if (disposing)
            {
                if (_extra != null)
                {
                    _extra.Dispose();
                    _extra = null;
                }
            }
        }
    }

}
