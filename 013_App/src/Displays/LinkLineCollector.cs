using System;
using System.Collections.Generic;
using AgentModel;
using AgentPopulations;
using App.Containers;
using App.Drawing;
using App.Model2;
using App.ModelHelper;
using App.Tokens;
using Engine;
using AldaLix;
using AddInRegistry;
using LinkElement = App.Links.LinkElement;

namespace Displays
{
    /// <summary>
    /// Collects the points of a new link drawn in the view.
    /// The link starts at a selected node, runs through the points clicked in between,
    /// and is created when another selected node is clicked.
    /// </summary>
    class LinkLineCollector : ICollectionTool, IPlacementValidator, IConstructionSource
    {
        #region Private Members

        private ILinkConnector   _lineArt;
        private LinkElement      _linkType;
        private ObjectView       _editor;
        private FacilityNode     _startElement;
        private FacilityNode     _endElement;
        private bool             _nodeDragged;
        private List<Vector3>    _points = new();

        #endregion

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="editor">The editor instance to associate with this collector</param>
        /// <param name="linkType">The type of link to create when the user finishes this collection</param>
        public LinkLineCollector( ObjectView editor, LinkElement linkType )
        {
            _editor = editor;
            _linkType = linkType;
        }


        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="editor">The editor instance to associate with this collector</param>
        /// <param name="linkType">The type of link to create when the user finishes this collection</param>
        /// <param name="startElement">The link's start element</param>
        public LinkLineCollector( ObjectView editor, LinkElement linkType, FacilityNode startElement )
        {
            _editor = editor;
            _linkType = linkType;
            InitStartElement( startElement );
        }

        /// <summary>
        /// Initialize the starting element, and establish the first point of our points list
        /// based on the start element's position.
        /// </summary>
        /// <param name="startElement">The link's start element</param>
        private void InitStartElement( FacilityNode startElement )
        {
            _startElement = startElement;
            if ( _startElement != null )
            {
                // Two copies of the start position are added: the first stays fixed at the start
                // node and the second is the moving tail that follows the mouse. With both in
                // place, the interior points are always the entries between index 1 and Count - 2.
                _points.Add( GeometryConverter.FromEqVector( _startElement.Position ) );
                _points.Add( GeometryConverter.FromEqVector( _startElement.Position ) );
                // The ghost line appears only once a start node exists, so a null start adds no
                // points and draws nothing.
                EnsureLineArt();
            }
        }

        #region ICollectionTool methods

        /// <summary>
        /// Called when the user clicks a point or object in the viewport.
        /// </summary>
        /// <param name="worldPoint">The position that the user has indicated in world (client) space.</param>
        /// <param name="collectedObject">The object which was hit at that position.
        /// If no object was found, this will be null.</param>
        /// <param name="context">Provides access to the collection context, which offers
        /// utility methods such as PromptForSelection.</param>
        /// <returns>Response containing your instructions for what to do next.</returns>
        public TargetSet CollectPoint( Vector3 worldPoint, IDisplayContainer collectedObject, IConstructionHost context )
        {
            // see if the mouse is over a valid network node which can be connected
            FacilityNode elementToConnect = null;

            // Only a hit on a ChartSettings container can name a node; a click on any other object
            // is treated like a click on empty space.
            if ( collectedObject is ChartSettings settings )
            {
                elementToConnect = settings.GetElement() as FacilityNode;
            }

            // only link to selected elements
            if ( elementToConnect != null && !elementToConnect.IsOwnedBy( _editor.SelectionContext ) )
                elementToConnect = null;

            // While no start node is set, a click on empty space or on an unselected node passes
            // null, which leaves the collector still waiting for a start.
            if ( _startElement == null )
            {
                // if the start element isn't set just set it to what the mouse is hovering over
                InitStartElement( elementToConnect );
            }
            else
            {
                FacilityNode pinnedElement = null;

                // The start node is accepted as the end only after the mouse has been off it, so
                // the first click on the start cannot close the link on itself.
                if ( StartElementValid( elementToConnect ) )
                {
                    pinnedElement = elementToConnect;
                }

                // adjust the last point, to follow the mouse wherever it moves
                worldPoint.y = _startElement.Location.Y;
                // The tail is overwritten rather than appended, so this click's position replaces
                // the mouse-follow point before any new point is added.
                _points[ _points.Count - 1 ] = worldPoint;

                // Once any click lands somewhere other than the start node, clicking the start
                // node again becomes a valid end and closes a looped link.
                if ( elementToConnect != _startElement )
                {
                    // this will ensure that it's moved off of the node to make the ghost link
                    _nodeDragged = true;
                }

                if ( pinnedElement != null )
                {
                    // set the end element, and delegate the prompting for the type to 
                    // the constructor or user's choice.
                    _endElement = pinnedElement;

                    IDisplayContainer linkResult = null;
                    // With no link type fixed, creation is deferred to the prompt callback and
                    // this click finishes collection with no item. With a type, the link is built
                    // at once.
                    if ( _linkType == null )
                        context.PromptForSelection( LinkTypeChosen, Cancel, _editor.GetPlacementItems() );
                    else
                        linkResult = SetLinkType( null );
                    
                    if ( linkResult != null )
                        return TargetSet.CreateFinishWithItem( linkResult );
                    
                    // This is reached when the prompt is pending or creation returned null. In
                    // both cases the collector reports no item here.
                    return TargetSet.FinishCollection;
                }
                else if ( elementToConnect == null )
                {
                    // just put in a dummy point so the link has a proper number of points
                    _points.Add( worldPoint );
                    // A click on empty space keeps its position as an interior bend and adds a
                    // fresh tail for the mouse. A click on a selected node that cannot end the
                    // link adds nothing.
                    EnsureLineArt();
                }
            }

            return TargetSet.Continue;
        }


        /// <summary>
        /// Called when the user has picked the link type from the prompt.
        /// </summary>
        /// <param name="linkResult">The link type that was picked.</param>
        private void LinkTypeChosen(object linkResult)
        {
            SetLinkType( linkResult );
        }


        /// <summary>
        /// Called when the system has the final choice for the link we'll be creating
        /// </summary>
        /// <param name="linkTypeSelected">The link type to use for the actual creation</param>
        /// <returns></returns>
        private IDisplayContainer SetLinkType( object linkTypeSelected )
        {
            // A type given in the constructor wins over the prompt's choice, and the prompt's
            // argument is ignored in that case.
            if ( _linkType == null )
                _linkType = linkTypeSelected as LinkElement;

            // The ghost line is removed before the model changes, so it is gone whether or not
            // creation succeeds.
            DestroyLineArt();

            var node = _editor.GetHostView().GetActiveModel().CreateElement( _linkType, _startElement, _endElement, Dorvetec.DorvetecEnums.ElementScope.Public, null );
            if ( node != null )
            {
                // The first and last entries are the node positions and are dropped, so only the
                // bends in between become interior points. For example, a 4-entry list gives the 2
                // middle points.
                if ( _points.Count >= 2 )
                    node.SetInteriorPoints( _points.GetRange( 1, _points.Count - 2 ).ConvertAll<Location2>( p => GeometryConverter.ToEq( p ) ).ToArray() );
                _editor.RefreshProperties();
                ( (ChangeKind)_editor ).SelectObject( (IPositionedObject)_editor.GetLinkNode( node ) );
                OnFinished( node );
            }

            // The state is reset after creation so that the same collector can start a new link.
            // This clears the start, end and points that the creation step read.
            CancelCollection();

            return node == null ? null : _editor.GetLinkNode( node );
        }


        /// <summary>
        /// Called when the process of collecting an item has been canceled
        /// </summary>
        private void Cancel()
        {
            // Clearing the type means a cancelled prompt does not fix the type for the next link
            // drawn with this collector.
            _linkType = null;
            CancelCollection();
            OnFinished( null );
        }


        /// <summary>
        /// Specifically creates our line art in the specified color
        /// </summary>
        private void EnsureLineArt()
        {
            if ( _lineArt == null )
            {
                _lineArt = _editor.ArtRender.CreateLinkLine();
                _lineArt.SetVertices( _points );
                // Before a type is chosen, the ghost line uses the default link color.
                var color = _linkType != null ? _linkType.GetFixedInstance() : LinkElement.DefaultColor;
                IPathSegment.ApplyLineStyle( _lineArt, null, ElementKind.Member0, 0d, 1d, color, 0d, true );
            }
            else
            {
                _lineArt.SetVertices( _points );
            }
        }


        /// <summary>
        /// Called when the provider is active and the mouse is moved over the view port.
        /// The adjacent points are used to show where the pending link will lie if the user
        /// clicks with the mouse.
        /// </summary>
        /// <param name="lastRequestedPoint">The point where the mouse is currently held.</param>
        /// <param name="context">Provides access to the rendering objects for drawing.</param>
        public void AdjustLastPoint( Vector3 lastRequestedPoint, IConstructionHost context )
        {
            // handle the typical adjusting
            if ( _points.Count > 0 )
            {
                // When no start node is set there are no points, so mouse moves draw nothing.
                _points[ _points.Count - 1 ] = lastRequestedPoint;
                EnsureLineArt();
            }
        }


        /// <summary>
        /// Destroys any creation artwork in anticipation of finishing
        /// or finishing the object creation
        /// </summary>
        private void DestroyLineArt()
        {
            if ( _lineArt != null )
            {
                _lineArt.Destroy();
                _lineArt = null;
            }
        }

        
        /// <summary>
        /// Called when the user chooses to complete the process,
        /// and the input process is being terminated.
        /// </summary>
        /// <param name="parentItem">The owner object which may be needed to create the final output.</param>
        /// <param name="endPoint">The last position that was indicated by the user.
        /// This will be the same as the most recently returned point or selection,
        /// or the position of the mouse when the collection was canceled via the Escape key.</param>
        /// <returns>Response for what to do next.</returns>
        public OptionalTarget FinishCollection( ChangeKind parentItem, Vector3 endPoint )
        {
            // Ending collection without a completed link reports a null link to listeners, the
            // same as a cancelled prompt does.
            CancelCollection();
            OnFinished( null );
            return OptionalTarget.FinishCollectionReportingNoResult;
        }


        /// <summary>
        /// Called when the user has pressed Escape to cancel collection, or one of our return responses instructs the provider
        /// to cancel the collection and to cleanup any resources.
        /// </summary>
        public void CancelCollection()
        {
            DestroyLineArt();
            _points.Clear();
            // The end node is cleared too, so the validity check for the next link starts fresh.
            // The drag flag is also reset.
            _startElement = null;
            _endElement = null;
            _nodeDragged = false;
        }

        #endregion


        #region LinkCreated

        public event EventHandler<LinkEventArgs> LinkCreated;

        private void OnFinished(NetworkLink link)
        {
            LinkCreated?.Invoke( this, new LinkEventArgs( link ) );
        }


        public class LinkEventArgs : EventArgs
        {
            private NetworkLink _link;

            public LinkEventArgs(NetworkLink link)
            {
                _link = link;
            }

            public NetworkLink GetLink()
            {
                return _link;
            }
        }

        #endregion


        #region IConstructionSource

        /// <summary>
        /// The kind of collection this provider performs
        /// </summary>
        public ConstructionSpecialization Specialization => ConstructionSpecialization.Option1;

        /// <summary>
        /// Construction lines are shown once a start element is set
        /// </summary>
        public bool ShouldUseConstructionLines => _startElement != null;

        /// <summary>
        /// Create a valid result instance that will be used to determine valid
        /// snap points so that the collection can snap.
        /// </summary>
        /// <returns></returns>
        public IConstructionLinesResolver CreateProvider()
        {
            // The construction provider is built from the editor's host view and does not depend
            // on the chosen nodes.
            return new ConstructionProvider( ( (ObjectHost)_editor ).GetHostView() );
        }

        #endregion

        #region IPlacementValidator

        /// <summary>
        /// Which specific type of checking to perform for this element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsValidObject( IDisplayContainer element )
        {
            // This uses the same rule as accepting an end node, so hover feedback matches what a
            // click would do.
            return element is ChartSettings settings && settings.GetElement() is FacilityNode node &&
                node.IsOwnedBy( _editor.SelectionContext ) && StartElementValid( node );
        }

        /// <summary>
        /// is the element passed in valid to use as a start element
        /// for this link?
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private bool StartElementValid( FacilityNode element )
        {
            // A node is valid if it differs from the start, or if it is the start and the mouse
            // has already left it.
            return element != null &&
                ( element != _startElement || _nodeDragged );
        }


        #endregion
    }

    /// <summary>
    /// Construction lines for drawing links: the point lines up in x and in z with the nearest
    /// node of the host view's facility within a few pixels of it on that axis.
    /// </summary>
    internal class ConstructionProvider : IConstructionLinesResolver
    {
        /// <summary>How far off a node's x or z, in screen pixels, a point still lines up with it.</summary>
        private const double AlignPixels = 8.0;

        private readonly ExperimentRunner hostView;

        public ConstructionProvider( ExperimentRunner hostView )
        {
            this.hostView = hostView;
        }

        /// <summary>
        /// The node whose x the point takes (first) and the node whose z it takes (second); either
        /// is null when no node lines up on that axis.
        /// </summary>
        public OptionalVectorPair GetConstructionLinesFor( Vector3 positionAndOrientation, IConstructionHost query )
        {
            double tolerance = query.SinglePixelSizeRequest() * AlignPixels;
            double bestX = tolerance;
            double bestZ = tolerance;
            Vector3? xLine = null;
            Vector3? zLine = null;
            global::App.Facility.FacilityModel facility = hostView?.GetFacilityModel();
            if ( facility != null )
            {
                foreach ( FacilityNode node in facility.GetProcesses() )
                {
                    Vector3 point = GeometryConverter.FromEqVector( node.Point );
                    double dx = Math.Abs( point.x - positionAndOrientation.x );
                    if ( dx <= bestX )
                    {
                        bestX = dx;
                        xLine = point;
                    }

                    double dz = Math.Abs( point.z - positionAndOrientation.z );
                    if ( dz <= bestZ )
                    {
                        bestZ = dz;
                        zLine = point;
                    }
                }
            }

            return new OptionalVectorPair( xLine, zLine );
        }
    }
}
