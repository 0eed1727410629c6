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
using App.Links;

namespace Displays
{
    /// <summary>
    /// Moves one end of several already placed links onto another selected node.
    /// </summary>
    class MultiLinkCollector : ICollectionTool, IConstructionSource, IPlacementValidator
    {
        private readonly NetworkLink[]    _elements;
        private readonly ObjectView       _editor;
        private readonly LinkDirection    _mode;
        private readonly List<Vector3>[]  _points;
        private          ILinkConnector[] _lineArt;

        /// <summary>
        /// Constructor that allows a certain mode to determine rubberband behavior
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="elements"></param>
        /// <param name="mode"></param>
        public MultiLinkCollector( ObjectView editor, NetworkLink[] elements, LinkDirection mode )
        {
            _editor = editor;
            _elements = elements;
            _mode = mode;
            // An array is still made for a null link set so that the length stays 0 rather than
            // null. Later members do read _elements without a null check.
            _points = new List<Vector3>[ _elements?.Length ?? 0 ];
            for ( int i = 0; i < _points.Length; i++ )
            {
                _points[ i ] = new List<Vector3>();
            }

            if ( _elements != null )
            {
                for ( int i = 0; i < _elements.Length; i++ )
                {
                    var element = _elements[ i ];
                    // The list is replaced here, so the empty lists made just above only remain
                    // when _elements is null.
                    var list = new List<Vector3>();
                    _points[ i ] = list;

                    list.Add( element.BeginNode.Position.ToVector3() );
                    if ( element.InteriorPoints != null )
                    {
                        foreach ( Location2 p in element.InteriorPoints )
                        {
                            list.Add( p.ToVector3() );
                        }
                    }
                    list.Add( element.EndNode.Position.ToVector3() );

                    // In Forward mode the list is reversed so that the begin node sits last. The
                    // tail that follows the mouse is then the begin end, which is the end Forward
                    // moves.
                    if ( _mode == LinkDirection.Forward )
                    {
                        list.Reverse();
                    }
                }
            }
        }


        private void EnsureLineArt()
        {
            if ( _lineArt == null )
            {
                _lineArt = new ILinkConnector[ _elements.Length ];
                for ( int i = 0; i < _elements.Length; i++ )
                {
                    var line = _editor.ArtRender.CreateLinkLine();
                    // Each ghost line takes its color from its own link's definition, which is
                    // cast to LinkElement.
                    IPathSegment.ApplyLineStyle( line, null, ElementKind.Member0, 0d, 1d, ( _elements[ i ].Definition as LinkElement ).GetFixedInstance(), 0d, true );
                    line.SetVertices( _points[ i ] );
                    _lineArt[i] = line;
                }
            }
            else
            {
                for ( int i = 0; i < _elements.Length; i++ )
                {
                    // This path assumes the art array was sized for the same _elements, which
                    // holds because _elements is readonly.
                    _lineArt[i].SetVertices( _points[i] );
                }
            }
        }


        private void DestroyLineArt()
        {
            if ( _lineArt != null )
            {
                for ( int i = 0; i < _elements.Length; i++ )
                {
                    if ( _lineArt[ i ] != null )
                    {
                        _lineArt[ i ].Destroy();
                        _lineArt[ i ] = null;
                    }
                }
                _lineArt = null;
            }
        }


        /// <summary>
        /// Called when the provider is active and the mouse is moved over the view port.
        /// The adjacent points are used to show where the pending links will lie if the user
        /// clicks with the mouse.
        /// </summary>
        /// <param name="lastRequestedPoint">The point where the mouse is currently held.</param>
        /// <param name="context">Provides access to the rendering objects for drawing.</param>
        public void AdjustLastPoint( Vector3 lastRequestedPoint, IConstructionHost context )
        {
            // handle the typical adjusting
            for ( int i = 0; i < _elements.Length; i++ )
            {
                if ( _points[i].Count > 0 )
                {
                    // Every link's free end is moved to the same mouse point, so all ghost lines
                    // meet at the cursor.
                    _points[i][ _points[i].Count - 1 ] = lastRequestedPoint;
                }
            }

            EnsureLineArt();
        }


        /// <summary>
        /// Called when the user has pressed Escape to cancel collection, or one of our return responses instructs the provider
        /// to cancel the collection and to cleanup any resources.
        /// </summary>
        public void CancelCollection()
        {
            DestroyLineArt();
            for  ( int i = 0; i < _elements.Length; i++ )
            {
                _points[ i ].Clear();
            }
        }


        /// <summary>
        /// Called when the user clicks a point or object in the viewport.
        /// </summary>
        /// <param name="worldPoint">The position that the user has indicated in world (client) space.</param>
        /// <param name="collectedObject">The object which was hit at that position.
        /// If no object was found, this will be null.</param>
        /// <param name="context">Provides access to the collection context.</param>
        /// <returns>Response containing your instructions for what to do next.</returns>
        public TargetSet CollectPoint( Vector3 worldPoint, IDisplayContainer collectedObject, IConstructionHost context )
        {
            // A valid click raises LinkCreated with the links and the new node. Only then does
            // collection end; any other click continues.
            if ( tryApplySelectionEdit( collectedObject, LinkCreated ) )
            {
                CancelCollection();
                return TargetSet.FinishCollection;
            }

            return TargetSet.Continue;
        }

        /// <summary>
        /// Is this node the end node of any of the links being considered?
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool isLinkedToInOrOut( FacilityNode node )
        {
            foreach ( var link in _elements )
            {
                // This compares only EndNode. In Forward mode it rejects a node that already ends
                // one of the links, so no link ends up with both ends on the same node.
                if ( link.EndNode == node )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Is this node the begin node of any of the links being considered?
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool isLinkedToOutOrIn( FacilityNode node )
        {
            foreach ( var link in _elements )
            {
                // In Backward mode this rejects a node that already begins one of the links.
                if ( link.BeginNode == node )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This tries to apply an edit to the element set based on whether
        /// or not there is a selected node and whether they are currently
        /// being considered for edit.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="editComplete"></param>
        /// <returns></returns>
        private bool tryApplySelectionEdit( IDisplayContainer element, Action<NetworkLink[], FacilityNode, FacilityNode> editComplete )
        {
            // if the user selects a valid network node that is not already an end
            // of the links on the side being edited, it becomes the new node
            // for that end of the links.

            FacilityNode selectedElement = ( element as ChartSettings )?.GetElement() as FacilityNode;

            // Only nodes in the current selection can take over a link end.
            if ( selectedElement == null || !selectedElement.IsOwnedBy( _editor.SelectionContext ) )
                return false;

            switch ( _mode )
            {
                case LinkDirection.Forward:
                    if ( !isLinkedToInOrOut( selectedElement ) )
                    {
                        // In Forward mode the node is passed as the second argument with null as
                        // the third. In Backward mode the order is swapped, which tells the
                        // handler which end is replaced.
                        editComplete?.Invoke( _elements, selectedElement, null );
                        return true;
                    }
                    break;
                case LinkDirection.Backward:
                    if ( !isLinkedToOutOrIn( selectedElement ) )
                    {
                        editComplete?.Invoke( _elements, null, selectedElement );
                        return true;
                    }
                    break;
            }

            // A mode value other than Forward or Backward never accepts a node.
            return false;
        }


        public event Action<NetworkLink[], FacilityNode, FacilityNode> LinkCreated;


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
            CancelCollection();
            return OptionalTarget.FinishCollectionReportingNoResult;
        }


        /// <summary>
        /// Check whether the line collector should display construction lines...yes
        /// </summary>
        public bool ShouldUseConstructionLines => true;


        /// <summary>
        /// Create a valid result instance that will be used to determine valid
        /// snap points so that the collection can snap.
        /// </summary>
        /// <returns></returns>
        public IConstructionLinesResolver CreateProvider()
        {
            // This reads the first link, so it expects at least one link to be present.
            return new ConstructionProvider( _elements[ 0 ].ActiveModel );
        }


        /// <summary>
        /// The kind of collection this provider performs
        /// </summary>
        public ConstructionSpecialization Specialization => ConstructionSpecialization.Option1;


        /// <summary>
        /// Which specific type of checking to perform for this element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsValidObject( IDisplayContainer element )
        {
            // Passing a null callback turns the edit attempt into a pure check with no side
            // effects.
            return tryApplySelectionEdit( element, null );
        }

        public enum LinkDirection
        {
            Forward = 0,
            Backward = 1,
        }
    }
}
