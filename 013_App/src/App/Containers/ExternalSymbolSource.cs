using System.Collections.Generic;
using App.Drawing;
using Displays;

namespace App.Containers
{
  /// <summary>
  /// The external view's additional symbols: the drawing view over the ObjectSelection of the
  /// model's ExternalInfo, as ExternalSource is over the ExternalInfo itself.
  /// </summary>
  internal class ExternalSymbolSource : DrawingViewBase
  {
    public ExternalSymbolSource( ObjectSelection symbols ) : base( symbols )
    {
    }

    /// <summary>The symbols of the selection, in order.</summary>
    public IEnumerable<IStaticSymbol> ao()
    {
      return ( (ObjectSelection)GetProject() ).Objects;
    }
  }
}
