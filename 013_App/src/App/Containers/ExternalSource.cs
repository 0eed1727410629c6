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
    public ExternalInfo aN()
    {
      return GetProject() as ExternalInfo;
    }
  }
}
