using App.Drawing;
using App.Tokens;

namespace App.Containers
{
  /// <summary>
  /// The external view of a facility model: the drawing view that edits the model's external view
  /// graphics (its ExternalInfo), the way an object of the model looks where it is placed.
  /// </summary>
  internal class ExternalSource : DrawingViewBase
  {
    public ExternalSource( ExternalInfo externalInfo ) : base( externalInfo )
    {
    }

    /// <summary>The external view graphics the view edits.</summary>
    public ExternalInfo GetExternalInfo()
    {
      return GetProject() as ExternalInfo;
    }

    /// <summary>Whether the external view can be reset: it has graphics to take out.</summary>
    public bool CanResetGraphics()
    {
      return GetExternalInfo().GetItems().Count > 0;
    }

    /// <summary>Resets the external view: every graphic is taken out of it.</summary>
    public void ResetGraphics()
    {
      GetExternalInfo().Clear();
    }

    /// <summary>
    /// The adding of an external node to a facility model, as an undoable step beside the command
    /// that binds it (the facility view's CreateNodeCommand): the node is already added when the
    /// step is recorded; undo removes it with its links (RemoveNodeWithUndo) and redo puts it back
    /// at its place (RestoreNode).
    /// </summary>
    internal class AddExternalNodeCommand : global::Commands.IUndoableAction
    {
      private readonly App.Facility.FacilityModel model;

      private readonly App.Elements.ExternalNode node;

      private App.Facility.FacilityModel.NodeUndo removed;

      public AddExternalNodeCommand( App.Facility.FacilityModel model , App.Elements.ExternalNode node )
      {
        this.model = model;
        this.node = node;
      }

      public void Do()
      {
        if ( this.removed != null )
        {
          this.model.RestoreNode( this.removed );
          this.removed = null;
        }
      }

      public void Undo()
      {
        this.removed = this.model.RemoveNodeWithUndo( this.node , false );
      }
    }
  }
}
