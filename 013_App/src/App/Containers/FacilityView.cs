/*
 * Editing view for a facility layout that turns mouse, keyboard and drag-and-drop input into
 * placed objects, drawn links and in-place renames, and wraps model changes in undoable commands.
 * A definition picked in the library is held as pending until the next mouse-down or move starts a
 * drawing collector. A library drag instead creates or reuses a live instance: DragOver moves it,
 * and DragDrop records it while DragLeave removes it. Selection queries decide which commands are
 * available, and the chaining, routing and external-node actions build links or nodes from the
 * current selection. The nested commands keep a removal record so that undo and redo remove and
 * restore the same instance, and the nested view state saves the library panel layout with the
 * camera state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using AldaLix;

using AddInContexts;
using AgentModel;
using AgentPopulations;
using App.Adapters;
using App.Adapters2;
using App.Drawing;
using App.EditHelpers;
using App.Edits;
using App.Elements;
using App.Expressions;
using App.Facility;
using App.ListViews;
using App.Model2;
using App.ModelHelper;
using App.Properties;
using App.Tokens;
using Commands;
using Constraints;
using Csv;
using Displays;
using Editing;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using App.FunctionBases;
using App.Support2;
using LinkElement = App.Links.LinkElement;
using ChangeKind = AgentPopulations.ChangeKind;
using ChartSettings = AgentModel.ChartSettings;
using PointCollector = App.Adapters.PointCollector;
using CreateObjectCommand = App.Edits.CreateObjectCommand;

namespace App.Containers
{
  /// <summary>
  /// A view for editing the facility layout of a model.
  /// </summary>
  internal class FacilityView : DashboardElementBase, IClosingNotifier
  {
    /// <summary>
    /// Owns the library panel state for this view; its show-filter flag and layout are saved with
    /// the view, and NotifyClosing detaches it.
    /// </summary>
    readonly LibraryManager libraryManager;
    /// <summary>
    /// Supplies the active agents, named views and follow distance, and handles keys and camera
    /// moves; NotifyClosing disposes it.
    /// </summary>
    readonly NamedViewsFactory viewHelper;
    /// <summary>
    /// Set when a press on a node starts a link drawing in OnSelectingObject, so that the next
    /// mouse-up finishes that drawing instead of opening a rename.
    /// </summary>
    bool isCreatingLinkFromNode;
    /// <summary>
    /// Set by a second press on the item that is already the single selection. Any mouse move
    /// clears it, so HandleMouseUp opens the rename editor only for a click that stayed in place.
    /// </summary>
    bool pendingRename;
    /// <summary>
    /// Library definition waiting to be drawn. TryStartPendingDrawing uses it once and clears it,
    /// and cancelling a drawing also clears it.
    /// </summary>
    FacilityModel pendingDefinition;
    /// <summary>
    /// Link definition being dragged from the library; no instance exists for it until it is
    /// dropped on a node.
    /// </summary>
    LinkElement draggedLinkDefinition;
    /// <summary>
    /// Instance shown while a non-link definition is dragged over the view. It is either newly
    /// created or the view helper's drag instance made visible, and it is null when no such drag is
    /// in progress.
    /// </summary>
    AttachedObjectType draggedInstance;

    /// <summary>
    /// Undo-history command seen at the last CanChainLinks check; the cached canChain answer is
    /// reused until the current command changes.
    /// </summary>
    IUndoableAction lastCheckedCommand;
    bool canChain;

    /// <summary>
    /// Both flags must be held together for a press on a node to start a link from it.
    /// </summary>
    SceneView.SelectionModifiers linkModifiers = SceneView.SelectionModifiers.Exclusive | SceneView.SelectionModifiers.Extended;

    /// <summary>
    /// Create a new layout view.
    /// </summary>
    public FacilityView( ObjectView view , ILibraryCollection libraries ) : base( view )
    {
      // The library manager is given this view so it can call back into it.
      this.libraryManager = new LibraryManager( libraries , this );
      // The helper receives delegates rather than values, so it reads the view control and editor
      // context each time it needs them, not only as they were at construction.
      this.viewHelper = new NamedViewsFactory( view , new Func<IDisplayOptions>( this.ProvideViewControl ) , new Func<ProjectController>( this.ProvideEditorContext ) );
    }

    /// <summary>
    /// access to the library manager
    /// </summary>
    public LibraryManager GetLibraryManager()
    {
      return this.libraryManager;
    }

    internal NamedViewsFactory GetViewHelper()
    {
      return this.viewHelper;
    }

    /// <summary>
    /// all objects shown by the view
    /// </summary>
    public IEnumerable<Agent2> ViewObjects
    {
      get
      {
        return this.GetViewHelper().ActiveAgents;
      }
    }

    /// <summary>
    /// Gets the object view hosting this view.
    /// </summary>
    public ObjectView GetFacilityHost()
    {
      // An explicit cast, so a project of any other type throws InvalidCastException here and in
      // every method that goes through the host.
      return (ObjectView) (object) this.Project;
    }

    // The object view hosting this view, under the names callers use.
    public ObjectView GetObjectHost() => this.GetFacilityHost();

    public ObjectView GetObjectView() => this.GetFacilityHost();

    /// <summary>
    /// The edition and licence capabilities of the model the view shows (its model context's
    /// ExportSettings); the library panel offers its context menu only where they allow it.
    /// </summary>
    public global::Engine.ExportSettings b() => global::Engine.ExportSettings.A( this.GetFacilityHost().GetFacility().ModelContext );

    /// <summary>
    /// Called prior to anything else on the mouse-down event.
    /// </summary>
    protected override bool HandleMouseDownBeforeSelection( Ray ray , SceneView.SelectionModifiers modifiers , IConstructionHost host )
    {
      // The view helper sees the press first. Then any library definition picked since the last
      // press starts its drawing, before the base class runs its own handling of the press.
      this.GetViewHelper().HandleMouseDownBeforeSelection( ray , modifiers , host );
      this.TryStartPendingDrawing();
      return base.HandleMouseDownBeforeSelection( ray , modifiers , host );
    }

    /// <summary>
    /// When nothing is selected, the host view itself is returned.
    /// </summary>
    public override IEnumerable<object> SelectedObjects
    {
      get
      {
        var selected = base.SelectedObjects;

        // With nothing selected, the host view stands in as the selected object. With no host or
        // host view, an empty sequence is returned rather than null.
        if ( selected == null || !selected.Any() )
        {
          if ( GetFacilityHost() != null )
          {
            if ( GetFacilityHost().GetHostView() != null )
            {
              return Enumerable.Repeat( GetFacilityHost().GetHostView() , 1 );
            }
          }
        }

        return selected ?? Enumerable.Empty<object>();
      }
    } // public override IEnumerable<object> SelectedObjects

    protected override bool OnSelectingObject( IPositionedObject item , SceneView.SelectionModifiers modifiers )
    {
      // A press on a node chart item that is owned by the project's selection context, with both
      // link modifiers held, starts a link drawing from that node, and true reports the press as
      // handled.
      if ( item != null && item is ChartSettings &&
            ((ChartSettings) item).Cm() is FacilityNode &&
            (modifiers & this.linkModifiers) == this.linkModifiers &&
            (item as ChartSettings).Cm().IsOwnedBy( this.GetProject().SelectionContext ) )
      {
        // Lets HandleMouseUp pass the release to this link drawing.
        this.isCreatingLinkFromNode = true;
        var collector = new LinkLineCollector( this.GetFacilityHost() , (LinkElement) null , (FacilityNode) ((ChartSettings) item).Cm() );
        // OnLinkCreated records the finished link for undo.
        collector.LinkCreated += new EventHandler<LinkLineCollector.LinkEventArgs>( this.OnLinkCreated );
        base.StartDrawing( collector );
        return true;
      }

      // Pressing with exactly the additive modifier on the item that is already the single
      // selection marks a possible rename; MouseMove clears the mark if the pointer moves before
      // release.
      if ( this.GetProject().GetSelection().IsSingle() && item == this.GetProject().GetSelection().GetFirst() && modifiers == SceneView.SelectionModifiers.Additive )
      {
        this.pendingRename = true;
      }

      return false;
    }

    protected override bool CanMoveUnderSelectionSet( IPositionedObject item , AgentPopulations.SelectionSet selection )
    {
      // A path segment whose link has no interior points is not moved as part of a selection.
      if ( item is IPathSegment && ((IPathSegment) item).CG().InteriorPoints == null )
      {
        return false;
      }

      if ( !base.CanMoveUnderSelectionSet( item , selection ) )
      {
        return false;
      }

      // An attachable item is not moved when the selection also holds the chart item of the object
      // it is attached to; any other item may move once the base check passes.
      var attachable = item as IAttachable;

      if ( attachable == null )
      {
        return true;
      }

      return !selection.Exists( other => other is ChartSettings && (object) (other as ChartSettings).Cm() == (object) attachable.AttachedObject );
    }

    public override bool MouseMove( Ray ray , SceneView.SelectionModifiers modifiers , IConstructionHost host )
    {
      // Any movement cancels a pending click-to-rename.
      this.pendingRename = false;
      return base.MouseMove( ray , modifiers , host );
    }

    protected override bool HandleMouseMove( Ray ray , SceneView.SelectionModifiers modifiers , IConstructionHost host )
    {
      // Starts a pending library definition and feeds this move to the drawing. Because of the
      // short-circuit, nothing reaches HandleDrawingMove when no definition was pending, and false
      // is returned.
      if ( this.TryStartPendingDrawing() && this.HandleDrawingMove( ray , modifiers , host ) )
      {
        return true;
      }

      return false;
    }

    protected override bool HandleMouseUp( Ray ray , SceneView.SelectionModifiers modifiers , IConstructionHost host )
    {
      // A release after a node-started link press passes the click to the drawing before the flag
      // is cleared; otherwise a still-pending rename opens the in-place editor. False is returned
      // in every case.
      if ( this.isCreatingLinkFromNode )
      {
        this.HandleDrawingClick( ray , modifiers , host );
        this.isCreatingLinkFromNode = false;
      }
      else if ( this.pendingRename )
      {
        this.BeginRenameInPlace( host );
        this.pendingRename = false;
      }

      return false;
    }

    /// <summary>
    /// End drawing mode
    /// </summary>
    public override void CancelCurrentDrawingOperation( DrawingViewBase.CancelMode mode )
    {
      // Dropping the pending definition keeps a later mouse-down or move from restarting the
      // cancelled drawing.
      this.pendingDefinition = null;
      base.CancelCurrentDrawingOperation( mode );
    }

    /// <summary>
    /// Remembers the definition selected in the library if this view can create an instance of it
    /// </summary>
    /// <param name="definition">definition object</param>
    public void SetPendingDefinition( FacilityModel definition )
    {
      // A definition this view cannot place is ignored and leaves any earlier pending one in
      // place. Picking the same definition again shows the axis; picking a different one hides it.
      if ( this.CanCreateInstanceOf( definition ) )
      {
        if ( this.pendingDefinition == definition )
        {
          base.SetAxisVisible( true );
        }
        else
        {
          base.SetAxisVisible( false );
        }

        this.pendingDefinition = definition;
      }
    }

    /// <summary>
    /// Records the creation of a link drawn from a node
    /// </summary>
    private void OnLinkCreated( object sender , LinkLineCollector.LinkEventArgs e )
    {
      // The link already exists in the model, so its addition is recorded rather than executed.
      // Nothing is recorded without an editor context or a link.
      if ( this.EditorContext != null && e.GetLink() != null )
      {
        this.EditorContext.GetProjectContext().HUX.Record( new AddLinkCommand( e.GetLink() , ((ObjectHost) this.GetFacilityHost()).X() ) , null , null );
      }
    }

    /// <summary>
    /// Starts drawing with the definition selected in the library, if any.
    /// Return true if a drawing operation was started
    /// </summary>
    private bool TryStartPendingDrawing()
    {
      // A link definition gets a link collector; any other definition gets a point collector whose
      // events take and release the refresh lock. Either way the pending definition is cleared, so
      // each pick starts only one drawing.
      bool result = false;

      if ( this.pendingDefinition != null )
      {
        if ( pendingDefinition is LinkElement )
        {
          var linkCollector = new LinkLineCollector( this.GetFacilityHost() , (LinkElement) pendingDefinition );
          base.StartDrawing( linkCollector );
          result = true;
        }
        else
        {
          var pointCollector = new PointCollector( this.GetFacilityHost() , pendingDefinition );
          pointCollector.Changed += new EventHandler( this.OnCollectorChanged );
          pointCollector.CreatedDrivingObject += new EventHandler<PointCollector.PointCollectedEventArgs>( this.OnPointCollected );
          base.StartDrawing( pointCollector );
          result = true;
        }
        this.pendingDefinition = null;
      }

      return result;
    }

    bool CanCreateInstanceOf( FacilityModel definition )
    {
      // Either the licence info's V check passes or the definition is fully resolved; in both
      // cases the facility must also accept placing the definition.
      return ( ((DrawingViewBase) this).GetLicenseInfo().V() || definition.IsFullyResolved() ) &&
              ((ObjectHost) this.GetFacilityHost()).X().CanPlace( definition );
    }

    /// <summary>
    /// Handle a drag and drop operation (e.g., when dropping a definition from
    /// the library view).
    /// </summary>
    /// <returns>true if an object is being placed by this drag</returns>
    public override bool DragEnter( Ray ray , string definitionName , IConstructionHost host )
    {
      // The drop point is where the ray meets the horizontal plane y = 0. A ray that misses that
      // plane, such as one parallel to it, places nothing.
      var intersection = ray.Intersects( new Plane( Vector3.UNIT_Y , 0 ) );
      if ( intersection.first )
      {
        var point = ray.GetPoint( intersection.second );
        // Snapping to the grid applies only when object display is enabled and a host is given.
        if ( this.GetObjectDisplayEnabled() && host != null )
        {
          point = host.SnapToGridRequest( point );
        }
        if ( libraryManager != null )
        {
          var definition = libraryManager.GetLibraries().ObjectDefinitionFor( definitionName );
          if ( definition != null )
          {
            // Only non-link definitions create an instance during the drag; a link waits until it
            // is dropped on a node.
            if ( !(definition is LinkElement) )
            {
              // The refresh lock and z() taken here are released by DragDrop, and by DragLeave for
              // an instance created in this method.
              if ( this.EditorContext != null )
              {
                this.EditorContext.EnterRefreshLock();
              }
              this.GetFacilityHost().z();
              // The helper's drag instance is shown again and reused when it belongs to the same
              // entity definition and is not already in the host. Otherwise a new public instance
              // is created at the snapped point, provided the definition may be placed.
              if ( definition is EntityDefinition && this.GetViewHelper().DragInstance != null && this.GetViewHelper().DragInstance.definition == definition &&
                !this.GetFacilityHost().ContainsObject( (AttachedObjectType) this.GetViewHelper().DragInstance ) )
              {
                this.GetFacilityHost().SetObjectVisible( (AttachedObjectType) this.GetViewHelper().DragInstance , true );
                this.draggedInstance = this.GetViewHelper().DragInstance;
              }
              else if ( this.CanCreateInstanceOf( definition ) )
              {
                this.draggedInstance = ((ObjectHost) this.GetFacilityHost()).X().A( definition , ElementScope.Public , ExternalInfo.A( definition , GeometryConverter.ToEq( point ) ) , (AttachedObjectType) null );
              }

              // True tells the caller that this drag is placing an object.
              if ( this.draggedInstance != null )
              {
                return true;
              }
            }
            else
            {
              // The link definition is kept for DragOver and DragDrop; false is returned because
              // no object is placed yet.
              this.draggedLinkDefinition = definition as LinkElement;
              return false;
            }
          }
        }
      }

      return false;
    } // public override bool DragEnter(Ray ray, string definitionName)

    FacilityNode HitTestNode( Ray ray , IConstructionHost host )
    {
      // Returns the facility node behind the chart item under the ray, or null when nothing is hit
      // or the hit is not a node chart item.
      DisplayPlacement hit = ((AgentModel.SymbolEditor) this).ToggleLayerLock().Htr.HitTest( new RayHit( ray , host ) );
      if ( hit.CWQ != null )
      {
        var item = hit.CWQ.Object as ChartSettings;
        if ( item != null )
        {
          return item.Cm() as FacilityNode;
        }
      }

      return null;
    }

    /// <summary>
    /// Get hit information for the specified location in the view
    /// </summary>
    /// <returns>information about what is at the specified location</returns>
    public override string GetInfoFor( Ray ray , IConstructionHost host )
    {
      // A tip from the hit list takes priority: the last RunSpaceTarget with a non-blank tip, if
      // it also provides tips. Failing that, the hit's CWQ object is used when it provides tips.
      // With no hit tester or no tip, the base text is returned.
      if ( Project.Htr != null )
      {
        DisplayPlacement hit = Project.Htr.HitTest( new RayHit( ray , host ) );

        var tipObject = hit.CWq?.Select( element => (IPositionedObject) element.Object ).LastOrDefault( item => item is RunSpaceTarget && !string.IsNullOrWhiteSpace( ((RunSpaceTarget) item).ObjectTip ) ) as IObjectTipProvider;
        var tipProvider = tipObject
          ?? hit.CWQ?.Object as IObjectTipProvider;
        if ( tipProvider != null )
        {
          return tipProvider.ObjectTip;
        }
      }
      return base.GetInfoFor( ray , host );
    } // public override string GetInfoFor(Ray ray)

    /// <summary>
    /// Handle moving the dragged object around
    /// </summary>
    public override bool DragOver( Ray ray , IConstructionHost host )
    {
      if ( draggedInstance != null )
      {
        var intersection = ray.Intersects( new Plane( Vector3.UNIT_Y , 0 ) );
        if ( intersection.first )
        {
          var point = ray.GetPoint( intersection.second );
          if ( this.GetObjectDisplayEnabled() && host != null )
          {
            point = host.SnapToGridRequest( point );
          }

          // The location is rebuilt from the definition and the snapped point on every move, and
          // applied only when it differs from the current one.
          Location2 location = ExternalInfo.A( draggedInstance.definition as FacilityModel , GeometryConverter.ToEq( point ) );
          if ( (Location2) draggedInstance.Location != location )
          {
            draggedInstance.a( location , ValueMode.Cmy );
          }
          return true;
        }
      }
      else if ( this.draggedLinkDefinition != null )
      {
        // Over a node, a dragged link reports the drop as accepted. Elsewhere the base class
        // decides, and it is called without a host.
        if ( this.HitTestNode( ray , host ) != null )
        {
          return true;
        }
      }

      return base.DragOver( ray , null );
    } // public override bool DragOver(Ray ray, object data)

    /// <summary>
    /// Remove the object created for the drag/drop
    /// </summary>
    public override void DragLeave()
    {
      // The helper's drag instance is only hidden again. An instance created in DragEnter is
      // destroyed, and the refresh lock and z() taken there are released.
      if ( this.draggedInstance != null )
      {
        if ( this.draggedInstance != null && this.draggedInstance == this.GetViewHelper().DragInstance )
        {
          this.GetFacilityHost().SetObjectVisible( (AttachedObjectType) this.GetViewHelper().DragInstance , false );
        }
        else
        {
          ((ObjectHost) GetFacilityHost()).X().DestroyObjectInstance( draggedInstance , true );

          if ( this.EditorContext != null )
          {
            this.EditorContext.ExitRefreshLock();
          }
          this.GetFacilityHost().aA();
        }

        this.draggedInstance = null;
      }
      else if ( this.draggedLinkDefinition != null )
      {
        // Nothing was created for a link drag, so forgetting the definition is enough.
        this.draggedLinkDefinition = null;
      }
    } // public override void DragLeave()

    protected override IUndoableAction CommandForDrawing( IDisplayContainer item )
    {
      // Maps a finished drawing to its undo command: a chart item adds its object instance, a path
      // segment adds its link, and anything else falls back to the base class.
      if ( item is ChartSettings )
      {
        return new AddObjectCommand( EditorContext , ((ChartSettings) item).Cm() , ((ObjectHost) GetFacilityHost()).X() );
      }
      if ( item is IPathSegment )
      {
        return new AddLinkCommand( ((IPathSegment) item).CG() , ((ObjectHost) GetFacilityHost()).X() );
      }
      return base.CommandForDrawing( item );
    }

    /// <summary>
    /// Drop the dragged object into the view
    /// </summary>
    public override void DragDrop( Ray ray , IConstructionHost host )
    {
      if ( this.draggedInstance != null )
      {
        // The instance is kept locally and the field is cleared before any command is recorded.
        // For the helper's instance only the visibility change is recorded; for a new instance its
        // addition is recorded, since it is already in the model.
        AttachedObjectType instance = this.draggedInstance;
        var isHelperInstance = this.draggedInstance == this.GetViewHelper().DragInstance;
        this.GetFacilityHost().RefreshObject( this.draggedInstance );
        this.draggedInstance = null;
        if ( this.EditorContext != null )
        {
          this.EditorContext.ExitRefreshLock();
          if ( isHelperInstance )
          {
            this.EditorContext.GetProjectContext().HUX.Record( new SetVisibilityCommand( this.GetFacilityHost() , this.GetViewHelper().DragInstance , true ) , null , null );
          }
          else
          {
            this.EditorContext.GetProjectContext().HUX.Record( new AddObjectCommand( this.EditorContext , instance , ((ObjectHost) this.GetFacilityHost()).X() ) , null , null );
          }
        }

        // Pairs with z() from DragEnter and runs even without an editor context.
        this.GetFacilityHost().aA();
      }
      else if ( this.draggedLinkDefinition != null )
      {
        // A link dropped on a node starts a link drawing from that node; a link dropped anywhere
        // else is discarded.
        var node = this.HitTestNode( ray , host );
        if ( node != null )
        {
          var collector = new LinkLineCollector( this.GetFacilityHost() , this.draggedLinkDefinition , node );
          base.StartDrawing( collector );
        }
        this.draggedLinkDefinition = null;
      }
    } // public override void DragDrop(Ray ray)

    protected override void SetupReadContext( ModelReader reader )
    {
      // Definitions named in the data being read are resolved through the facility's own
      // definition registry.
      base.SetupReadContext( reader );

      ((LoadContext) reader).SetDefinitionRegistry( ((ObjectHost) this.GetFacilityHost()).X().GetDefinitionRegistry() );
    }

    protected override void BeforePasteObject()
    {
      base.BeforePasteObject();

      // The lock and z() are held for the whole paste; AfterPasteObject releases them in reverse
      // order before the base class finishes.
      if ( this.EditorContext != null )
      {
        this.EditorContext.EnterRefreshLock();
      }

      this.GetFacilityHost().z();
    }

    protected override void AfterPasteObject()
    {
      if ( this.EditorContext != null )
      {
        this.EditorContext.ExitRefreshLock();
      }

      this.GetFacilityHost().aA();

      base.AfterPasteObject();
    }

    public void AddNode()
    {
      // AddNode and the Add methods below each start a drawing whose collector receives the host
      // and the first selected item as a chart item; that argument is null when the first item is
      // of another type.
      this.AddNamedNode( null );
    }

    public void AddNamedNode( string text )
    {
      // The text goes to the collector unchanged; AddNode passes null.
      this.StartDrawing( new PolylineCollector( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings , text ) );
    }

    public void AddDisplayNode()
    {
      this.StartDrawing( new StatusLabelFactory( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddPlacementNode()
    {
      this.StartDrawing( new RectangleAdapter( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddAnchor()
    {
      this.StartDrawing( new StatusChartElement( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddLinkDefault()
    {
      this.AddLinkNamed( null );
    }

    public void AddLinkNamed( string text )
    {
      this.StartDrawing( new StatusChartFactory( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings , text ) );
    }

    public void AddJoinDefault()
    {
      this.AddJoinNamed( null );
    }

    public void AddJoinNamed( string text )
    {
      this.StartDrawing( new StatusChartRectangle( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings , text ) );
    }

    public void AddRouteNode()
    {
      this.StartDrawing( new CircleGaugeFactory( GetFacilityHost() , GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddSplitNode()
    {
      this.StartDrawing( new LinearGaugeFactory( this.GetFacilityHost() , this.GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddMergeNode()
    {
      this.StartDrawing( new RichLabelFactory( GetFacilityHost() , GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddSignalNode()
    {
      this.StartDrawing( new ButtonObjectFactory( GetFacilityHost() , GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    public void AddGateNode()
    {
      this.StartDrawing( new VolumeBarFactory( GetFacilityHost() , GetProject().GetSelection().GetFirst() as ChartSettings ) );
    }

    /// <summary>
    /// Creates a custom link symbol and places it in the view
    /// </summary>
    public void AddCustomLink( PenStyle from , PenStyle to , SymbolList spline , double width , double height , string name , string description )
    {
      // The symbol is built with the editor's services, so an editor context must exist. It is
      // then placed through PlaceSymbol with a null second argument.
      var symbol = SymbolEditor.CreateSymbol( from , to , spline , width , height , name , description, EditorContext.GetServices());

      this.PlaceSymbol( symbol , null );
    }

    /// <summary>
    /// Rename the selected item in place
    /// </summary>
    /// <param name="view"></param>
    public void BeginRenameInPlace( IConstructionHost view )
    {
      // Only a chart item or path segment as the first selected item can be renamed. The host
      // window must exist, the target's name must be changeable and its label bounds must be
      // found; otherwise the call does nothing.
      if ( view == null )
      {
        throw new ArgumentNullException( "view" );
      }

      AttachedObjectType target = null;
      ITextBounds bounds = null;

      if ( this.EditorContext != null && EditorContext.GetHostWindow() != null )
      {
        var node = this.GetProject().GetSelection().GetFirst() as ChartSettings;
        if ( node != null )
        {
          // For a chart item the target is its object instance, and the label comes from its
          // entity graphics.
          target = node.Cm();
          var graphics = ((ChangeKind) this.GetFacilityHost()).G( node ) as EntityGraphics;
          if ( graphics != null )
          {
            bounds = graphics.GetLabel();
          }
        }

        var segment = this.GetProject().GetSelection().GetFirst() as IPathSegment;
        if ( segment != null )
        {
          // For a path segment the target is its link instance, and the label comes from the
          // segment display.
          target = segment.CG();
          var label = ((ChangeKind) this.GetFacilityHost()).G( segment ) as IPathSegment.LinkSegmentDisplay;
          if ( label != null )
          {
            bounds = label.GetLabel();
          }
        }

        if ( target != null && target.CanChangeName )
        {
          if ( bounds != null )
          {
            // The editor opens over the label's bounds in this view, prefilled with the current
            // instance name.
            var rectangle = bounds.GetBounds( view );

            this.EditorContext.GetHostWindow().OpenRenameInPlaceEditor( rectangle , target.InstanceName , new StringValidator( newName => {
              // A target without a parent refuses every name.
              if ( target.Parent == null )
              {
                return false;
              }

              string error = string.Empty;
              // Both the general and the interactive rename rules must accept the name. An
              // accepted name is applied through an undoable property command; a refused one shows
              // the error text and the validator returns false.
              if ( target.CanRenameTo( newName , ref error ) && target.CanInteractivelyRenameTo( newName , ref error ) )
              {
                this.EditorContext.GetProjectContext().HUX.Execute( new SetRestorablePropertyCommand( target , newName ) );
                return true;
              }

              this.EditorContext.GetHostWindow().NotifyError( error , false );
              return false;
            } ) );
          }
        }
      }
    } // public void BeginRenameInPlace( IConstructionHost view )

    protected override bool HandleDeletingObject( IDisplayContainer item )
    {
      // Object instances and links are removed through an undoable RemoveObjectCommand; items that
      // are neither go to the base class.
      AttachedObjectType instance = null;

      if ( item is ChartSettings )
      {
        instance = ((ChartSettings) item).Cm();
      }
      else if ( item is IPathSegment )
      {
        instance = ((IPathSegment) item).CG();
      }

      if ( instance != null )
      {
        if ( this.GetEditorContext() != null )
        {
          // A node with a non-null HIX is left in place and false is returned. An instance is also
          // left in place when there is no editor context.
          if ( !(instance is FacilityNode) || ((FacilityNode) instance).HIX == null )
          {
            this.GetEditorContext().GetProjectContext().HUX.Execute( new RemoveObjectCommand( this.EditorContext , ((ObjectHost) this.GetFacilityHost()).X() , instance ) );

            return true;
          }
        }
      }
      else
      {
        return base.HandleDeletingObject( item );
      }

      return false;
    }

    /// <summary>
    /// Gets the collection of named views for this view.  Named views are
    /// pre-configured camera positions.
    /// </summary>
    /// <returns>the set of named views</returns>
    public override SceneView.INamedViews NamedViews
    {
      get
      {
        return this.GetViewHelper().GetNamedViews();
      }
    }

    /// <summary>
    /// Gets the name of the XML element to use when saving and loading page views to and from XML.
    /// </summary>
    public override string XmlElementName
    {
      get
      {
        // Saving and loading page views both use this element name, so the two must agree.
        return "Facility";
      }
    }

    /// <summary>
    /// Write out additional attributes that need to be remembered for this view.
    /// </summary>
    /// <remarks>This does NOT write out the X, Y, zoom, etc that the base class has already done.</remarks>
    protected override void WriteXmlAttributes( XmlWriter writer )
    {
      // These attributes are written before the base ones. ReadXmlAttributes reads the same two
      // names back, so a rename has to be made in both places.
      XmlHelper.A( writer , "FollowDistanceRatio" , this.GetViewHelper().GetFollowDistanceRatio() , 0.0 );
      XmlHelper.A( writer , "ShowFilter" , this.libraryManager.GetShowFilter() );
      base.WriteXmlAttributes(writer);
    }

    /// <summary>
    /// Read any attributes needed by this view.
    /// </summary>
    /// <remarks>This does NOT read the X, Y, zoom, etc that the base class has already done.</remarks>
    protected override void ReadXmlAttributes( XmlReader reader )
    {
      // Each value found is passed to its setter, which forwards it to the view helper or the
      // library manager.
      XmlHelper.A( reader , "FollowDistanceRatio" , new Action<double>( SetFollowDistanceRatio ) );

      XmlHelper.A( reader , "ShowFilter" , new Action<bool>( SetShowFilter ) );

      base.ReadXmlAttributes(reader);
    }

    /// <summary>
    /// Checks to see if the view contains the specified object.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool OwnsObject( object obj )
    {
      // The checks run in this order and the first matching type decides. Nodes are checked
      // against the facility's processes and other instances against its elements. Chart items and
      // path segments go through their instances, agents through their definition, and expression
      // holders through their owner. Remaining display containers go through the host's l().
      if ( obj is FacilityNode )
      {
        return ((ObjectHost) this.GetFacilityHost()).X().GetProcesses().Contains( (FacilityNode) obj );
      }

      if ( obj is AttachedObjectType )
      {
        return ((ObjectHost) this.GetFacilityHost()).X().GetElements().Contains( (AttachedObjectType) obj );
      }

      if ( obj is ChartSettings )
      {
        return this.OwnsObject( ((ChartSettings) obj).Cm() );
      }

      if ( obj is IPathSegment )
      {
        return this.OwnsObject( ((IPathSegment) obj).CG() );
      }

      if ( obj is Agent2 )
      {
        return ((IEnumerable<Element>) ((ObjectHost) this.GetFacilityHost()).X().GetElements()).Contains( ((Agent2) obj).Definition );
      }

      if ( obj is DataSourceExpressions )
      {
        return this.GetFacilityHost().l().Contains( ((DataSourceExpressions) obj).GetOwner() as IDisplayContainer );
      }

      if ( obj is IDisplayContainer )
      {
        return this.GetFacilityHost().l().Contains( (IDisplayContainer) obj );
      }

      return base.OwnsObject( obj );
    }

    /// <summary>
    /// Select the object in the view.
    /// </summary>
    /// <param name="obj">the object to select</param>
    /// <param name="index">the search results index value</param>
    /// <returns></returns>
    public override bool SelectObject( object obj , string index )
    {
      // A named view matching the object is jumped to first. Agents are never selected directly,
      // and everything else goes to the base class.
      if ( NamedViewSelection.TryGoTo( this.GetFacilityHost() , this.GetViewControl() , obj ) )
      {
        return true;
      }

      if ( obj is Agent2 )
      {
        return false;
      }

      return base.SelectObject( obj , index );
    } // public override bool SelectObject(object obj, string index)

    /// <summary>
    /// Gets an object snapshot that can be used to undo/redo changes to the view
    /// </summary>
    protected override SceneView.ViewState CreateViewState()
    {
      // The snapshot also carries the library panel layout; see FacilityViewState.
      return new FacilityViewState( this );
    }

    /// <summary>
    /// Get all the child views that should remain synchronized with this view
    /// </summary>
    internal override IEnumerable<SceneView> SynchronizedViewStateViews( ModelViewManager manager )
    {
      // Only the manager's planning facility view, when there is one, is kept in step; otherwise
      // the sequence is empty.
      if ( manager == null || manager.PlanningFacilityView == null )
      {
        yield break;
      }

      yield return manager.PlanningFacilityView;
    }

    /// <summary>
    /// Creates an explicit external node for each selected node.
    /// </summary>
    internal void HookCreateNamingHandler()
    {
      // Nothing is created when the facility is an agent definition; otherwise each selected item
      // is offered a new explicit external node.
      if ( ((ObjectHost) this.GetFacilityHost()).X() is AgentDefinition )
      {
        return;
      }

      this.GetProject().GetSelection().ForEach( new Action<IPositionedObject>( this.CreateExplicitExternalNode ) );
    }

    /// <summary>
    /// Creates an implicit external node for each selected node.
    /// </summary>
    internal void HookRenameHandler()
    {
      // As above, but each selected node is offered an implicit external node.
      if ( ((ObjectHost) this.GetFacilityHost()).X() is AgentDefinition )
      {
        return;
      }

      this.GetProject().GetSelection().ForEach( new Action<IPositionedObject>( this.CreateImplicitExternalNode ) );
    }

    /// <summary>
    /// Determines if an explicit external node can be created for the selected node.
    /// </summary>
    /// <returns></returns>
    public bool HasUnconnectedSelection()
    {
      // True only for a single selected node that no external object already references through
      // the Node input logic. False for agent definitions, for other selections and when the
      // facility has no object list.
      if ( ((ObjectHost) this.GetFacilityHost()).X() is AgentDefinition )
      {
        return false;
      }

      if ( this.GetProject().GetSelection().HasItems() && this.GetProject().GetSelection().IsSingle() )
      {
        if ( TypeMatcher.Matches<ChartSettings>( this.GetProject().GetSelection().GetFirst() , item => item.IsNode() ) )
        {
          var selected = this.GetProject().GetSelection().GetFirst() as ChartSettings;
          var node = selected.Cm() as FacilityNode;
          if ( ((ObjectHost) this.GetFacilityHost()).X().GetObjects() != null )
          {
            // With external objects A (Node input logic, pointing at this node) and B (Implicit),
            // A fails the test, so the result is false.
            return ((ObjectHost) this.GetFacilityHost()).X().GetObjects().All( external => external.GetInputLogicType() != NodeInputLogicType.Node || external.GetNode() != node );
          }
        }

      }
      return false;
    }

    /// <summary>
    /// Determines if an implicit external node can be created for the selected node.
    /// </summary>
    /// <returns></returns>
    public bool IsSelectionUnnamed()
    {
      // True only when the single selected node has an external node property whose value is blank
      // or the text "null".
      if ( ((ObjectHost) this.GetFacilityHost()).X() is AgentDefinition )
      {
        return false;
      }

      if ( this.GetProject().GetSelection().HasItems() && this.GetProject().GetSelection().IsSingle() )
      {
        if ( TypeMatcher.Matches<ChartSettings>( this.GetProject().GetSelection().GetFirst() , item => item.IsNode() ) )
        {
          var selected = this.GetProject().GetSelection().GetFirst() as ChartSettings;
          var node = selected.Cm() as FacilityNode;
          if ( node != null )
          {
            // Only the node's first external node property is consulted.
            var property = node.propertyGroup.OfType<ExternalNodeProperty>().FirstOrDefault();
            if ( property != null )
            {
              if ( string.IsNullOrWhiteSpace( property.HXJ ) || property.HXJ == "null" )
              {
                return true;
              }
            }
          }
        }

      }

      return false;
    } // public bool IsSelectionUnnamed()

    /// <summary>
    /// Determines if the single selected item is a node that can be edited.
    /// </summary>
    /// <returns></returns>
    public bool CanEditSelectedNode()
    {
      // Any single selected node qualifies unless the facility is an agent definition.
      if ( ((ObjectHost) this.GetFacilityHost()).X() is AgentDefinition )
      {
        return false;
      }

      if ( this.GetProject().GetSelection().HasItems() && this.GetProject().GetSelection().IsSingle() )
      {
        if ( TypeMatcher.Matches<ChartSettings>( this.GetProject().GetSelection().GetFirst() , item => item.IsNode() ) )
        {
          return true;
        }
      }

      return false;
    } // public bool CanEditSelectedNode()

    /// <summary>
    /// Determines if any selected node has a pending move.
    /// </summary>
    /// <returns></returns>
    public bool HasSelectedTipObject()
    {
      // True when at least one selected chart item is not a node and can be resized to its symbol;
      // these are the items ApplyPendingMove changes.
      if ( this.GetProject().GetSelection().HasItems() )
      {
        if ( this.GetProject().GetSelection().Exists( selected => TypeMatcher.Matches<ChartSettings>( selected , item => !item.IsNode() && item.CanResizeToSymbol() ) ) )
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines if any selected object is not a node.
    /// </summary>
    public bool HasSelectedLockedObject()
    {
      if ( this.GetProject().GetSelection().HasItems() )
      {
        // True when at least one selected chart item is not a node; selected items of other types
        // do not count.
        if ( this.GetProject().GetSelection().Exists( selected => TypeMatcher.Matches<ChartSettings>( selected , item => !item.IsNode() ) ) )
        {
          return true;
        }
      }

      return false;
    }// public bool HasSelectedLockedObject()

    /// <summary>
    /// Applies the pending moves of the selected objects.
    /// </summary>
    public void UpdateSelectionState()
    {
      // Every resize runs inside a single scope of the undo manager, opened before the first item
      // and closed after the last.
      using ( this.EditorContext.GetProjectContext().HUX.CreateScope( (Func<IDisposable>) null , null ) )
      {
        this.GetProject().GetSelection().ForEach( new Action<IPositionedObject>( ApplyPendingMove ) );
      }
    }

    /// <summary>
    /// Enumerates the object instances shown in this view.
    /// </summary>
    public IEnumerable<AttachedObjectType> SelectedInstances()
    {
      // Chart item instances come first, followed by the link instances of selected path segments,
      // both read from the host's selection.
      return this.GetFacilityHost().GetSelection().GetItems().OfType<ChartSettings>().Select( item => item.Cm() ).Concat( this.GetFacilityHost().GetSelection().GetItems().OfType<IPathSegment>().Select( segment => segment.CG() ) );
    }

    public IEnumerable<AttachedObjectType> GetSelectedObjects() => this.SelectedInstances();

    /// <summary>
    /// Same result as EnumerateAvailableObjects: the lists that hold every selected instance.
    /// </summary>
    public IEnumerable<ListDefinition> GetSelectedLists() => this.EnumerateAvailableObjects();

    /// <summary>
    /// Enumerates the lists that contain every object instance of this view.
    /// </summary>
    public IEnumerable<ListDefinition> EnumerateAvailableObjects()
    {
      // With nothing selected, no list is returned; without this check, All would be true for an
      // empty selection and every list would qualify.
      if ( !this.SelectedInstances().Any() )
      {
        yield break;
      }

      foreach ( var list in ((ObjectHost) this.GetFacilityHost()).X().GetLists() )
      {
        // SelectedInstances is evaluated again for each list, and a list is kept only when its P
        // check passes for every selected instance name.
        if ( this.SelectedInstances().All( instance => list.P( instance.InstanceName ) ) )
        {
          yield return list;
        }
      }
    }

    /// <summary>
    /// Provide special keyboard functionality
    /// </summary>
    public override bool HandleKey( ColumnFlags keyCode , ColumnFlags modifiers , IConstructionHost view )
    {
      // For the key cIA the helper gets the first chance; if it declines, an in-place rename
      // starts, and the key counts as handled either way. Other keys go to the helper and then to
      // the base class.
      char key = this.GetCharFromKey( keyCode , modifiers );
      if ( keyCode == ColumnFlags.cIA )
      {
        if ( this.GetViewHelper().HandleKey( key , keyCode , modifiers , view ) )
        {
          return true;
        }

        this.BeginRenameInPlace( view );

        return true;
      }

      if ( this.GetViewHelper().HandleKey( key , keyCode , modifiers , view ) )
      {
        return true;
      }

      return base.HandleKey( keyCode , modifiers , view );
    }

    protected override void OnChangeViewCamera()
    {
      // The helper is told the camera is moving before the base class handles the change.
      this.GetViewHelper().OnCameraMoving();

      base.OnChangeViewCamera();
    }

    // the commands that added nodes, in the order of the undo history
    IEnumerable<AddObjectCommand> GetNodeAddCommands()
    {
      // Only the unbroken run of node additions at the head of the undo commands counts; the first
      // command that is not an AddObjectCommand for a FacilityNode ends it. For [add node, add
      // node, move, add node] the result holds two commands.
      return this.GetEditorContext().GetProjectContext().HUX.UndoCommands().TakeWhile( command => {
        var addCommand = command as AddObjectCommand;
        return addCommand != null && addCommand.GetInstance() != null && addCommand.GetInstance() is FacilityNode;
      } ).OfType<AddObjectCommand>();
    }

    /// <summary>
    /// Determines if there are at least two recently added nodes to link
    /// </summary>
    public bool CanChainLinks()
    {
      // False without a project context. The count is recomputed only when the current undo
      // command differs from the one last seen, so repeated checks reuse canChain while nothing
      // changes.
      if ( this.GetEditorContext().GetProjectContext() == null )
      {
        return false;
      }
      if ( this.GetEditorContext().GetProjectContext().HUX.CurrentCommand() != lastCheckedCommand )
      {
        canChain = this.GetNodeAddCommands().Count() >= 2;
        lastCheckedCommand = this.GetEditorContext().GetProjectContext().HUX.CurrentCommand();
      }
      return canChain;
    } // public bool CanChainLinks()

    /// <summary>
    /// Links the recently added nodes in sequence
    /// </summary>
    public void CreateChainedLinks( LinkElement definition )
    {
      var commands = this.GetNodeAddCommands().ToList();

      if ( commands.Count < 2 )
      {
        return;
      }

      // Consecutive commands are paired, with From taken from the next entry and To from the
      // current one. For [c0, c1, c2] the pairs are (c1, c0) and (c2, c1), giving one link fewer
      // than there are nodes.
      var pairs = commands
        .Where( ( command , index ) => index < commands.Count - 1 )
        .Select( ( command , index ) => new FromToPair<AddObjectCommand, AddObjectCommand>( commands[ index + 1 ] , command ) );

      // All links form one undo group, and the selection is cleared first so that only the new
      // link segments end up selected.
      this.GetEditorContext().GetProjectContext().HUX.BeginGroup();
      this.GetFacilityHost().ClearSelection();
      using ( this.GetFacilityHost().s() )
      {
        foreach ( var pair in pairs )
        {
          // Each link joins the pair's two nodes and is recorded as already added; its segment is
          // added to the selection when the host shows one.
          var link = ((ObjectHost) this.GetFacilityHost()).X().AddConnector( definition , pair.From.GetInstance() as FacilityNode , pair.To.GetInstance() as FacilityNode , ElementScope.Public , null );

          this.GetEditorContext().GetProjectContext().HUX.Record( new AddLinkCommand( link , ((ObjectHost) this.GetFacilityHost()).X() ) , null , null );

          var segment = this.GetFacilityHost().GetLinkNode( link );
          if ( segment != null )
          {
            ((ChangeKind) this.GetFacilityHost()).AddToSelection( (IPositionedObject) segment );
          }
        }
      }
      this.GetEditorContext().GetProjectContext().HUX.EndGroup( (Func<IDisposable>) null , (Func<IDisposable>) null , null );
    } // public void CreateChainedLinks(LinkElement definition)

    /// <summary>
    /// Reconnects the selected links in the forward direction
    /// </summary>
    public void ArrangeHorizontally()
    {
      // Both arrange methods only choose the direction; StartMultiLinkCollection collects the
      // links and starts the drawing.
      this.StartMultiLinkCollection( MultiLinkCollector.LinkDirection.Forward );
    }

    /// <summary>
    /// Reconnects the selected links in the backward direction
    /// </summary>
    public void ArrangeVertically()
    {
      this.StartMultiLinkCollection( MultiLinkCollector.LinkDirection.Backward );
    }

    void StartMultiLinkCollection( MultiLinkCollector.LinkDirection direction )
    {
      // Only selected path segments backed by a NetworkLink are collected; with none, no drawing
      // starts.
      var links = this.Project.GetSelection().GetItems().Where( item => (item as IPathSegment)?.ObjectInstance is NetworkLink )
                                      .Select( item => (item as IPathSegment)?.ObjectInstance as NetworkLink ).ToArray();

      if ( links == null || links.Length == 0 )
      {
        return;
      }

      var collector = new MultiLinkCollector( this.GetFacilityHost() , links , direction );
      // When the collector reports the new end nodes, OnLinksReconnected applies them.
      collector.LinkCreated += new Action<NetworkLink[], FacilityNode, FacilityNode>( this.OnLinksReconnected );

      base.StartDrawingWithMode( collector , DrawingViewBase.StartMode.Default );
    }
    void OnLinksReconnected( NetworkLink[] links , FacilityNode from , FacilityNode to )
    {
      // With an undo manager, the reconnection of all links runs as one undoable command. Without
      // one, each link is reconnected directly and nothing is recorded.
      var undoManager = this.EditorContext?.GetProjectContext()?.HUX;
      if ( undoManager != null )
      {
        undoManager.Execute( new MultiInstanceSwapCommand( links , from , to ) );
        return;
      }
      foreach ( var link in links )
      {
        link.A( from , to , null ,false );
      }
    }
    /// <summary>
    /// Places path nodes on the single selected link
    /// </summary>
    public void EditLinkGeometry( NodeObject node )
    {
      // Exactly one selected NetworkLink segment is required; with none or several the call does
      // nothing.
      var segments = this.Project.GetSelection().GetItems().Where( item => (item as IPathSegment)?.ObjectInstance is NetworkLink )
                                         .Select( item => new {
                                           Instance = (item as IPathSegment)?.ObjectInstance as NetworkLink ,
                                           SimLink = item as IPathSegment
                                         } ).ToArray();

      if ( segments.Length != 1 )
      {
        return;
      }

      var placer = new PathNodePlacer( ((AgentModel.SymbolEditor) this).ToggleLayerLock() , segments[ 0 ].Instance , segments[ 0 ].SimLink , node );
      // Each placed point becomes an undoable CreateObjectCommand in OnPathNodePlaced.
      placer.PointCollected += new Action<NetworkLink, NodeObject, Vector3, int>( this.OnPathNodePlaced );
      base.StartDrawing( placer );
    }

    /// <summary>
    /// Records the connection of a link to a node
    /// </summary>
    public void ConnectLinkToNode( FacilityNode node , NetworkLink link )
    {
      // Nothing is merged when the node or link was created automatically, when the node has a HIX
      // value, or when any link already at the node was created automatically. Otherwise the merge
      // runs as an undoable command when an editor context exists.
      if ( node.AutoCreated || node.HIX != null ||
          link.AutoCreated || node.EnumerateLinks().Any( existing => existing.AutoCreated ) )
      {
        return;
      }

      this.GetEditorContext()?.GetProjectContext().HUX.Execute( new MergeNodeCommand( ((ObjectHost) this.GetFacilityHost()).X() , node , link ) );
    }

    /// <summary>
    /// Determines if exactly two nodes are selected for a route.
    /// </summary>
    public bool CanRouteSelection()
    {
      // The selection must hold exactly two items, and its A check runs with a predicate that
      // accepts only node chart items.
      if ( this.Project.GetSelection().GetCount() == 2 && this.Project.GetSelection().A( item => item is ChartSettings && (item as ChartSettings).IsNode() ) )
      {
        return true;
      }

      return false;
    }

    public string GetRouteDescription()
    {
      // An empty string when the selection cannot be routed; otherwise the two instance names, in
      // selection order, fill the localized label.
      if ( !this.CanRouteSelection() )
      {
        return string.Empty;
      }

      var first = this.Project.GetSelection().GetItems().First() as ChartSettings;
      var second = this.Project.GetSelection().GetItems().Skip( 1 ).First() as ChartSettings;

      return string.Format( LocalizedStrings.LabelCreateLinkRoute() , first.Cm().InstanceName , second.Cm().InstanceName );
    }

    /// <summary>
    /// Creates a link between the two selected nodes that follows a geographic route.
    /// </summary>
    public void CreateGeoRoute( LinkElement definition )
    {
      if ( !this.CanRouteSelection() )
      {
        return;
      }

      // The first selected item becomes the link's start node and the second its end node.
      var first = this.Project.GetSelection().GetItems().First() as ChartSettings;
      var second = this.Project.GetSelection().GetItems().Skip( 1 ).First() as ChartSettings;

      var settings = this.GetFacilityHost().GetHostView().GetSettings();

      // Both positions are converted through the host view's coordinate system into the start and
      // end points passed to the routing call.
      var start = settings.GetCoordinateSystem().A( first.Position );
      var end = settings.GetCoordinateSystem().A( second.Position );

      PointSet route = null;
      string routeError = null;
      using ( this.EditorContext.GetHostWindow()?.NotifyInLongOperation() )
      {
        route = this.EditorContext.GetHostWindow().GeographicTools.Route( start , end , out routeError );
      }

      // A null route produces a localized error naming both nodes, with the routing error text on
      // a new line when there is one, and no link is created.
      if ( route == null )
      {
        var message = string.Format( LocalizedStrings.Error_CouldNotCreateLinkRoute() , first.Cm().InstanceName , second.Cm().InstanceName );
        if ( !string.IsNullOrWhiteSpace( routeError ) )
        {
          message += Environment.NewLine + routeError;
        }

        this.EditorContext.GetHostWindow().NotifyError( message , false );
        return;
      }

      // The link's interior points are only the route's own points converted to world coordinates;
      // the start and end are the nodes themselves.
      var link = ((ObjectHost) this.GetFacilityHost()).X().AddConnector( definition , first.Cm() as FacilityNode , second.Cm() as FacilityNode , ElementScope.Public , null );
      var points = new List<GeographicPoint>();
      points.Add( start );
      points.AddRange( route.Points );
      points.Add( end );
      var interiorPoints = route.Points.Select( point => settings.GetCoordinateSystem().GeographicToWorld( point ) ).Select( vector => new Location2( vector.x , vector.y , vector.z ) ).ToArray();

      link.A( interiorPoints );

      // The length is no longer fixed and is set to the sum of the distances between consecutive
      // points, start and end included. It is written in invariant culture so it reads back the
      // same under any locale. For start, two route points and end, three distances are summed.
      link.LengthIsFixedProperty().HXJ = false.ToString();
      double distance = points.Skip( 1 ).Zip( points , ( current , previous ) => settings.GetCoordinateSystem().DistanceBetween( current , previous ) ).Sum();
      link.LengthProperty().HXJ = distance.ToString( CultureInfo.InvariantCulture );

      var command = new AddLinkCommand( link , ((ObjectHost) this.GetFacilityHost()).X() );
      // The link already exists, so its addition is recorded rather than executed.
      this.EditorContext.GetProjectContext().HUX.Record( command , null , null );
    } // public void CreateGeoRoute( LinkElement definition )

    /// <summary>
    /// Notify us that the window is closing so that we can release resources.
    /// </summary>
    public void NotifyClosing()
    {
      // Detaches the library manager and disposes the view helper, since the window is closing.
      this.libraryManager.Detach();
      this.GetViewHelper().Dispose();
    }

    private IDisplayOptions ProvideViewControl()
    {
      return this.GetViewControl();
    }

    private ProjectController ProvideEditorContext()
    {
      return this.GetEditorContext();
    }

    public ProjectController v() => this.ProvideEditorContext();

    private void OnCollectorChanged( object sender , EventArgs e )
    {
      // A change in the point collector takes the refresh lock; OnPointCollected releases it when
      // the driving object is created.
      if ( this.EditorContext != null )
      {
        this.EditorContext.EnterRefreshLock();
      }
    }

    private void OnPointCollected( object sender , PointCollector.PointCollectedEventArgs e )
    {
      if ( this.EditorContext != null )
      {
        this.EditorContext.ExitRefreshLock();
      }
    }

    private void SetFollowDistanceRatio( double ratio )
    {
      this.GetViewHelper().SetFollowDistanceRatio( ratio );
    }
    private void SetShowFilter( bool show )
    {
      this.libraryManager.SetShowFilter( show );
    }

    private void CreateExplicitExternalNode( IPositionedObject item )
    {
      var selected = item as ChartSettings;
      if ( selected != null )
      {
        var node = selected.Cm() as FacilityNode;
        if ( node != null )
        {
          // The suggested name is the node's instance name with each '@' replaced by '_', then
          // made unique in the facility; for "Dock@2" the suggestion starts from "Dock_2".
          var uniqueName = ((ObjectHost) this.GetFacilityHost()).X().GetUniqueName( node.InstanceName.Replace( '@' , '_' ) , false );

          if ( this.EditorContext.GetHostWindow() != null )
          {
            var name = this.EditorContext.GetHostWindow().PromptForString( LocalizedStrings.ExternalNodeNameTitle() , LocalizedStrings.ExternalNodeNamePrompt() , uniqueName , new StringTransform( this.ValidateExplicitNodeName ) );
            // A cancelled or blank answer creates nothing.
            if ( string.IsNullOrWhiteSpace( name ) )
            {
              return;
            }

            // The external node is placed at the node's GRb location and refers to the node
            // through the Node input logic, the node's name and its definition name. Its addition
            // is recorded with no property to restore.
            var externalNode = ((ObjectHost) this.GetFacilityHost()).X().AddNode();
            externalNode.SetLocation( node.GRb );
            externalNode.InstanceName = name;
            externalNode.GetInputLogicTypeProperty().HXJ = NodeInputLogicType.Node.ToString();
            externalNode.GetNodeProperty().HXJ = node.InstanceName;
            externalNode.GetNodeClassProperty().HXJ = node.definition.Name;

            this.EditorContext.GetProjectContext().HUX.Record( new CreateNodeCommand( node , externalNode , this.GetFacilityHost() , null , null ) , null , null );
          }
        }
      }
    } // private void CreateExplicitExternalNode( IPositionedObject item )

    private string ValidateExplicitNodeName( string name )
    {
      // Returns null for an acceptable name and the error text otherwise; blank names and invalid
      // identifiers are rejected.
      if ( string.IsNullOrWhiteSpace( name ) )
      {
        return LocalizedStrings.InvalidNameError();
      }

      string error = null;
      if ( !((ObjectHost) this.GetFacilityHost()).X().IsValidIdentifier( name , ref error ) )
      {
        return error;
      }
      return null;
    }
    private void CreateImplicitExternalNode( IPositionedObject item )
    {
      var selected = item as ChartSettings;
      if ( selected != null )
      {
        var node = selected.Cm() as FacilityNode;
        if ( node != null )
        {
          // Naming and prompting work as in the explicit case, but the new node uses the Implicit
          // input logic and the selected node's external node property is set to its name.
          var uniqueName = ((ObjectHost) this.GetFacilityHost()).X().GetUniqueName( node.InstanceName.Replace( '@' , '_' ) , false );

          if ( this.EditorContext.GetHostWindow() != null )
          {
            var name = this.EditorContext.GetHostWindow().PromptForString( LocalizedStrings.ExternalNodeNameTitle() , LocalizedStrings.ExternalNodeNamePrompt() , uniqueName , new StringTransform( this.ValidateImplicitNodeName ) );
            if ( string.IsNullOrWhiteSpace( name ) )
            {
              return;
            }

            var externalNode = ((ObjectHost) this.GetFacilityHost()).X().AddNode();
            externalNode.SetLocation( node.GRb );
            externalNode.InstanceName = name;
            externalNode.GetInputLogicTypeProperty().HXJ = NodeInputLogicType.Implicit.ToString();
            externalNode.GetNodeClassProperty().HXJ = node.definition.Name;

            var property = node.propertyGroup.OfType<ExternalNodeProperty>().FirstOrDefault();
            if ( property != null )
            {
              // The property's old value is kept in the command so that undo can put it back.
              var previousValue = property.HXJ;
              property.HXJ = externalNode.InstanceName;
              this.EditorContext.GetProjectContext().HUX.Record( new CreateNodeCommand( node , externalNode , this.GetFacilityHost() , property , previousValue ) , null , null );
            }
          }
        }
      }
    } // private void CreateImplicitExternalNode( IPositionedObject item )

    private string ValidateImplicitNodeName( string name )
    {
      // Applies the same rules as ValidateExplicitNodeName.
      if ( string.IsNullOrWhiteSpace( name ) )
      {
        return LocalizedStrings.InvalidNameError();
      }

      string error = null;
      if ( !((ObjectHost) this.GetFacilityHost()).X().IsValidIdentifier( name , ref error ) )
      {
        return error;
      }
      return null;
    }

    private void ApplyPendingMove( IPositionedObject item )
    {
      var selected = item as ChartSettings;
      if ( selected != null )
      {
        // Only non-node chart items that can be resized to their symbol change, each through its
        // own undoable resize to the symbol size.
        if ( !selected.IsNode() )
        {
          if ( selected.CanResizeToSymbol() )
          {
            this.EditorContext.GetProjectContext().HUX.Execute( new MoveNodeCommand( selected , selected.GetSymbolSize() ) );
          }
        }
      }
    } // private void ApplyPendingMove(IPositionedObject item)

    private void OnPathNodePlaced( NetworkLink link , NodeObject node , Vector3 location , int position )
    {
      // The placed point becomes an undoable object creation on the link, at the given location
      // and index; nothing runs without an editor context.
      this.GetEditorContext()?.GetProjectContext().HUX.Execute( new CreateObjectCommand( ((ObjectHost) this.GetFacilityHost()).X() , node , link , location , position ) );
    }

    /// <summary>
    /// Undoable addition of an object instance
    /// </summary>
    public sealed class AddObjectCommand : IUndoableAction, IDisposable
    {
      /// <summary>
      /// Editor context whose refresh batch wraps each Do and Undo.
      /// </summary>
      ProjectController context;

      /// <summary>
      /// the model the instance belongs to
      /// </summary>
      FacilityModel facility;

      /// <summary>
      /// instance being manipulated
      /// </summary>
      AttachedObjectType instance;

      /// <summary>
      /// restore info
      /// </summary>
      FacilityModel.RemovalRecord restoreInfo;

      /// <summary>
      /// Create the command
      /// </summary>
      public AddObjectCommand( ProjectController context , AttachedObjectType instance , FacilityModel facility )
      {
        this.context = context;
        this.facility = facility;
        this.instance = instance;
      }

      /// <summary>
      /// instance added
      /// </summary>
      public AttachedObjectType GetInstance()
      {
        return this.instance;
      }

      public void Do()
      {
        // Re-adds the instance from the record taken by Undo. Clearing the record afterwards keeps
        // Dispose from releasing objects that are back in the model.
        using ( this.context.BeginRefreshBatch() )
        {
          this.facility.RestoreObjectInstance( this.restoreInfo );
          this.restoreInfo = null;
        }
      }
      public void Undo()
      {
        using ( this.context.BeginRefreshBatch() )
        {
          // Removal returns the record that Do needs to restore the same instance.
          this.restoreInfo = this.facility.RemoveObjectInstance( this.instance );
        }
      }
      public void Dispose()
      {
        // Only a record still held, meaning the addition was undone and not redone, has its
        // objects released.
        if ( restoreInfo != null )
        {
          this.restoreInfo.DoneWithObjects();
          this.restoreInfo = null;
        }
      }
      public override string ToString()
      {
        return string.Format( LocalizedStrings.AddObjectInstance() , this.instance.definition.Name , this.instance.Name , this.facility.Runtime.Name );
      }
    }

    /// <summary>
    /// Undoable addition of a link
    /// </summary>
    public sealed class AddLinkCommand : IUndoableAction, IDisposable
    {
      /// <summary>
      /// the model the link belongs to
      /// </summary>
      FacilityModel facility;

      /// <summary>
      /// link being manipulated
      /// </summary>
      NetworkLink link;

      /// <summary>
      /// restore info
      /// </summary>
      FacilityModel.RemovalRecord restoreInfo;

      /// <summary>
      /// Create the command
      /// </summary>
      public AddLinkCommand( NetworkLink link , FacilityModel facility )
      {
        // Uses the same removal-record cycle as AddObjectCommand, but without a refresh batch
        // around Do and Undo.
        this.facility = facility;
        this.link = link;
      }

      public void Do()
      {
        this.facility.RestoreObjectInstance( this.restoreInfo );
        this.restoreInfo = null;
      }

      public void Undo()
      {
        this.restoreInfo = this.facility.RemoveObjectInstance( this.link );
      }

      public void Dispose()
      {
        if ( restoreInfo != null )
        {
          this.restoreInfo.DoneWithObjects();
          this.restoreInfo = null;
        }
      }

      public override string ToString()
      {
        return string.Format( LocalizedStrings.AddObjectInstance() , this.link.definition.Name , this.link.Name , this.facility.Name );
      }
    }

    /// <summary>
    /// Undoable removal of an object instance
    /// </summary>
    private class RemoveObjectCommand : IUndoableAction, IDisposable
    {
      ProjectController context;

      /// <summary>
      /// the model the instance belongs to
      /// </summary>
      FacilityModel facility;

      /// <summary>
      /// instance being manipulated
      /// </summary>
      AttachedObjectType instance;

      /// <summary>
      /// restore info
      /// </summary>
      FacilityModel.RemovalRecord restoreInfo;

      /// <summary>
      /// Create the command
      /// </summary>
      public RemoveObjectCommand( ProjectController context , FacilityModel facility , AttachedObjectType instance )
      {
        // This command is executed, so Do performs the removal and keeps the record for Undo.
        this.context = context;
        this.facility = facility;
        this.instance = instance;
      }

      public void Do()
      {
        using ( this.context.BeginRefreshBatch() )
        {
          this.restoreInfo = this.facility.RemoveObjectInstance( this.instance );
        }
      }

      public void Undo()
      {
        // Undo without a record, as when Do never ran, does nothing.
        if ( restoreInfo != null )
        {
          using ( this.context.BeginRefreshBatch() )
          {
            this.facility.RestoreObjectInstance( this.restoreInfo );
            this.restoreInfo = null;
          }
        }
      }

      public void Dispose()
      {
        // A record still held after Do means the instance stayed removed, so its objects are
        // released.
        if ( restoreInfo != null )
        {
          this.restoreInfo.DoneWithObjects();
          this.restoreInfo = null;
        }
      }

      public override string ToString()
      {
        return string.Format( LocalizedStrings.RemoveObjectInstance() , this.instance.definition.Name , this.instance.Name , this.facility.Name );
      }
    }

    /// <summary>
    /// The layout state
    /// </summary>
    protected class FacilityViewState : SceneView.ViewState
    {
      /// <summary>
      /// Library panel layout captured by FromView or read from XML; null means there is no layout
      /// to save or apply.
      /// </summary>
      LibraryManager.LayoutState layout;

      /// <summary>
      /// Create a new layout view state
      /// </summary>
      public FacilityViewState( FacilityView view )
      {

      }

      /// <summary>
      /// Creates a copy of the state without the library layout
      /// </summary>
      public override SceneView.ViewState CreateCopy()
      {
        // Copies leave out the library layout, so applying a copy leaves the panel as it is.
        var result = base.CreateCopy();

        var copy = result as FacilityViewState;
        if ( copy != null )
        {
          copy.layout = null;
        }

        return result;
      }

      /// <summary>
      /// Store the state information to XML to persist the state
      /// </summary>
      /// <param name="writer">the XmlWriter to write the state to</param>
      public override void WriteToXml( XmlWriter writer )
      {
        base.WriteToXml( writer );

        // Writes a Libraries element holding the panel width and one Library child per group with
        // its name, size and expanded flag; nothing is written when no layout is held.
        if ( this.layout != null )
        {
          writer.WriteStartElement( "Libraries" );

          XmlHelper.A( writer , "Width" , this.layout.Width , 0 );

          // Group elements are written only when the groups array exists and is not empty.
          if ( this.layout.Groups?.Length > 0 )
          {
            foreach ( var lib in this.layout.Groups )
            {
              writer.WriteStartElement( "Library" );
              XmlHelper.B( writer , "Name" , lib.Name );
              XmlHelper.A( writer , "Size" , lib.Size , 0 );
              XmlHelper.A( writer , "Expanded" , lib.Expanded );
              writer.WriteEndElement();
            }
          }

          writer.WriteEndElement();
        }
      } // public override void WriteToXml(XmlWriter writer)

      /// <summary>
      /// Loads the state information from an XmlReader
      /// </summary>
      /// <param name="reader">the reader</param>
      /// <returns>false if the state was not loaded for any reason (invalid data, etc)</returns>
      public override bool ReadFromXml( XmlReader reader )
      {
        // Reads back what WriteToXml writes. When a Libraries element is read, the state counts as
        // loaded; otherwise the base class reads from the reader.
        List<LibraryManager.SavedGroupState> libraries = null;
        int width = 0;
        if ( XmlHelper.A( reader , "Libraries" ,
        new XmlHelper.ElementReadAction( delegate( XmlReader librariesReader )
        {
          XmlHelper.A( librariesReader , "Width" , new Action<int>( delegate( int value ) { width = value; } ) );
        } ) ,
        new XmlHelper.ElementHandler( delegate( XmlReader librariesReader )
        {
          string name = null;
          int size = 0;
          bool expanded = false;

          // Each Library child adds one saved group state, and the list is created with the first
          // one.
          if ( XmlHelper.A( reader , "Library" ,
          new XmlHelper.ElementReadAction( delegate( XmlReader libraryReader )
          {
            XmlHelper.A( libraryReader , "Name" , new Action<string>( delegate( string value ) { name = value; } ) );
            XmlHelper.A( libraryReader , "Size" , new Action<int>( delegate( int value ) { size = value; } ) );
            XmlHelper.A( libraryReader , "Expanded" , new Action<bool>( delegate( bool value ) { expanded = value; } ) );
          } ) ,
          (XmlHelper.ElementHandler) null ) )
          {
            if ( libraries == null )
            {
              libraries = new List<LibraryManager.SavedGroupState>();
            }
            libraries.Add( new LibraryManager.SavedGroupState() { Name = name , Size = size , Expanded = expanded } );
            return true;
          }

          return false;
        } )
        ) )
        {
          // A layout is kept only when the width is nonzero or at least one group was read; a
          // width of 240 with no groups keeps the width and leaves the groups array unset.
          if ( width != 0 || libraries?.Count > 0 )
          {
            this.layout = new LibraryManager.LayoutState();
            this.layout.Width = width;
            if ( libraries != null )
            {
              this.layout.Groups = libraries.ToArray();
            }
          }

          // True even when no layout is kept, since the Libraries element itself was read.
          return true;
        }

        return base.ReadFromXml( reader );

      } // public override bool ReadFromXml(XmlReader reader)

      /// <summary>
      /// Save state from the view to this cached object
      /// </summary>
      public override void FromView( IDisplayOptions options , SceneView view )
      {
        // Captures the library layout before the base state; a view of another type or one without
        // a library manager leaves it null.
        this.layout = (view as FacilityView)?.GetLibraryManager()?.GetLayout();

        base.FromView( options , view );
      }

      /// <summary>
      /// Apply this state to the view
      /// </summary>
      public override void UpdateView( IDisplayOptions options , SceneView view )
      {
        // The layout is applied before the base state. Afterwards the host's animation flag is set
        // from GetLinkLabels.
        if ( this.layout != null )
        {
          (view as FacilityView)?.GetLibraryManager()?.SetLayout( this.layout );
        }

        base.UpdateView( options , view );

        var host = (view as FacilityView)?.GetFacilityHost();
        if ( host != null )
        {
          host.SetAnimationEnabled( this.GetLinkLabels() );
        }
      } // public override void UpdateView(IDisplayOptions options, SceneView view)
    } // protected class FacilityViewState

    /// <summary>
    /// Adds an external node bound to a node, optionally storing its name in the node's external node property
    /// </summary>
    private class CreateNodeCommand : IUndoableAction
    {
      FacilityNode node;
      /// <summary>
      /// External node property of the bound node, null for an explicit external node;
      /// previousValue is set only together with it.
      /// </summary>
      ExternalNodeProperty property;

      /// <summary>
      /// new external node
      /// </summary>
      ExternalNode externalNode;

      /// <summary>
      /// object view
      /// </summary>
      ObjectView host;

      /// <summary>
      /// helper command
      /// </summary>
      ExternalSource.AddExternalNodeCommand helper;

      string previousValue;

      /// <summary>
      /// Create the command
      /// </summary>
      public CreateNodeCommand( FacilityNode node , ExternalNode externalNode , ObjectView host , ExternalNodeProperty property , string previousValue )
      {
        this.node = node;
        this.externalNode = externalNode;
        this.host = host;

        if ( property != null )
        {
          this.property = property;
          this.previousValue = previousValue;
        }

        // The helper command does the actual adding and removing of the external node in the
        // facility.
        this.helper = new ExternalSource.AddExternalNodeCommand( ((ObjectHost) this.host).X() , this.externalNode );

      }

      /// <summary>
      /// Perform command
      /// </summary>
      public void Do()
      {
        // The property is set again on each redo because Undo put the earlier value back.
        helper.Do();
        if ( property != null )
        {
          property.HXJ = externalNode.InstanceName;
        }
      }
      public void Undo()
      {
        // Removes the external node, then restores the property's earlier value.
        helper.Undo();
        if ( property != null )
        {
          property.HXJ = previousValue;
        }
      }

      public override string ToString()
      {
        return LocalizedStrings.BindToExternalNode();
      }
    }

    /// <summary>
    /// Moves a node to a new location
    /// </summary>
    private class MoveNodeCommand : IUndoableAction
    {
      /// <summary>
      /// These vectors hold length in x, height in y and width in z.
      /// </summary>
      Vector3 target;
      Vector3 original;
      ChartSettings item;

      /// <summary>
      /// Create the move command
      /// </summary>
      public MoveNodeCommand( ChartSettings item , Vector3 target )
      {
        this.item = item;
        this.target = target;
        // The original size is read at construction, so the command must be created before the
        // resize it undoes.
        this.original = new Vector3( (float) this.item.Cm().GetSizeState().GetLength() , (float) this.item.Cm().GetSizeState().GetHeight() , (float) this.item.Cm().GetSizeState().GetWidth() );
      }

      public void Do()
      {
        // Passes x, z, y, so the instance receives length, width and height in the same order that
        // Undo uses.
        this.item.Cm().A( this.target.x , this.target.z , this.target.y );
      }

      public void Undo()
      {
        this.item.Cm().A( this.original.x , this.original.z , this.original.y );
      }

      public override string ToString()
      {
        return string.Format( LocalizedStrings.ActionResizeInstanceToGraphicSize() , this.item.Cm().InstanceName );
      }

    }
  }

  /// <summary>
  /// Two items taken together as the start and the end of something made between them (a link
  /// from one added node to the next).
  /// </summary>
  internal sealed class FromToPair<TFrom, TTo>
  {
    public FromToPair( TFrom from , TTo to )
    {
      // Holds the two values as given; From and To cannot change afterwards.
      this.From = from;
      this.To = to;
    }

    public TFrom From { get; }

    public TTo To { get; }
  }
}
