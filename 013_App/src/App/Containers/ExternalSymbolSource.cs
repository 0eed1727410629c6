using System.Collections.Generic;
using App.Adapters;
using App.Drawing;
using App.Support2;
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
    public IEnumerable<IStaticSymbol> GetSymbols()
    {
      return ( (ObjectSelection)GetProject() ).Objects;
    }

    /// <summary>The symbol shown now (the one the list's caption counts and previews).</summary>
    public IStaticSymbol GetShownSymbol()
    {
      return ( (ObjectSelection)GetProject() ).SelectedObject;
    }

    /// <summary>
    /// Add Additional External Symbol: a new default symbol is added and shown, as one undoable
    /// step.
    /// </summary>
    public void AddDefaultSymbol()
    {
      Record( new AddSymbolCommand( (ObjectSelection)GetProject() ) );
    }

    /// <summary>
    /// Whether Remove Active Additional External Symbol can run: the selection keeps at least one
    /// symbol, so there must be more than one.
    /// </summary>
    public bool CanRemoveShownSymbol()
    {
      return ( (ObjectSelection)GetProject() ).HasMultipleObjects;
    }

    /// <summary>
    /// Remove Active Additional External Symbol: the symbol shown now is removed, as one undoable
    /// step; the selection refuses to remove its last symbol.
    /// </summary>
    public void RemoveShownSymbol()
    {
      Record( new RemoveSymbolCommand( (ObjectSelection)GetProject() ) );
    }

    /// <summary>Shows a symbol of the selection (the one the additional symbols menu picked).</summary>
    public void ShowSymbol( IStaticSymbol symbol )
    {
      ( (ObjectSelection)GetProject() ).SelectObject( symbol );
    }

    /// <summary>
    /// A symbol chosen in a symbol gallery goes to the symbol shown now, with the materials of its
    /// look named <paramref name="lookName"/> (when given and found), as one undoable step.
    /// </summary>
    public void ChangeShownSymbol( SymbolDefinition symbol, string lookName )
    {
      IStaticSymbol shown = ( (ObjectSelection)GetProject() ).SelectedObject;
      if ( shown != null )
      {
        Record( new ChangeSymbolCommand( shown, symbol, lookName ) );
      }
    }

    /// <summary>The change goes through the undo stack; done directly without an editor context.</summary>
    private void Record( global::Commands.IUndoableAction command )
    {
      if ( GetEditorContext() != null )
      {
        GetEditorContext().g().HUX.Execute( command );
      }
      else
      {
        command.Do();
      }
    }

    /// <summary>Adds a default symbol (the first time) or puts the added one back; undo takes it out again.</summary>
    private class AddSymbolCommand : global::Commands.IUndoableAction
    {
      private readonly ObjectSelection selection;
      private IStaticSymbol added;
      private int index;

      public AddSymbolCommand( ObjectSelection selection )
      {
        this.selection = selection;
      }

      public void Do()
      {
        if ( added == null )
        {
          added = selection.AddDefaultObject();
          index = new List<IStaticSymbol>( selection.Objects ).IndexOf( added );
        }
        else
        {
          selection.InsertObjectAt( added, index );
        }
      }

      public void Undo()
      {
        selection.SelectObject( added );
        selection.RemoveSelectedObject();
      }

      public override string ToString()
      {
        return LocalizedStrings.AddSymbol();
      }
    }

    /// <summary>Gives a symbol of the selection another symbol (and look); undo gives back the symbol and materials it had.</summary>
    private class ChangeSymbolCommand : global::Commands.IUndoableAction
    {
      private readonly IStaticSymbol target;
      private readonly SymbolDefinition symbol;
      private readonly string lookName;
      private readonly SymbolDefinition oldSymbol;
      private readonly List<Presentation.SurfaceAddress> oldSurfaces;

      public ChangeSymbolCommand( IStaticSymbol target, SymbolDefinition symbol, string lookName )
      {
        this.target = target;
        this.symbol = symbol;
        this.lookName = lookName;
        oldSymbol = target.Symbol;
        oldSurfaces = new List<Presentation.SurfaceAddress>( target.CA() );
      }

      public void Do()
      {
        target.B( symbol );
        Presentation.SymbolLook look = lookName != null ? symbol?.FindLook( lookName ) : null;
        if ( look != null )
        {
          target.A( look, true );
        }
      }

      public void Undo()
      {
        target.B( oldSymbol );
        target.A( oldSurfaces );
      }

      public override string ToString()
      {
        return LocalizedStrings.ChangeSymbol();
      }
    }

    /// <summary>Removes the symbol shown now; undo puts it back at its place.</summary>
    private class RemoveSymbolCommand : global::Commands.IUndoableAction
    {
      private readonly ObjectSelection selection;
      private IStaticSymbol removed;
      private int index;

      public RemoveSymbolCommand( ObjectSelection selection )
      {
        this.selection = selection;
      }

      public void Do()
      {
        System.Tuple<IStaticSymbol, int> result = selection.RemoveSelectedObject();
        removed = result.Item1;
        index = result.Item2;
      }

      public void Undo()
      {
        selection.InsertObjectAt( removed, index );
      }

      public override string ToString()
      {
        return LocalizedStrings.RemoveSymbol();
      }
    }
  }
}
