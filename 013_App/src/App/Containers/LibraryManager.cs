using System;
using System.Collections.Generic;
using System.Linq;

using Constraints;
using Dorvetec.Containers;
using Dorvetec.Engine.Libraries;
using Dorvetec.Subdermal;
using App.Drawing;

namespace App.Containers
{
  /// <summary>
  /// Stands between a facility view and the library panel shown beside it: it holds the view's
  /// libraries, the panel's filter and per-library settings, and passes the panel's layout and the
  /// view's drawing state between them. (The project's own App.FunctionBases.LibraryManager owns
  /// and loads the libraries.)
  /// </summary>
  internal class LibraryManager
  {
    readonly ILibraryCollection libraries;
    readonly FacilityView view;
    readonly Dictionary<ILibrary2, bool> showDeprecated = new Dictionary<ILibrary2, bool>();
    bool showFilter;
    Action<DrawingViewBase.DrawState> drawStateChanged;
    Func<LayoutState> layoutProvider;
    Action<LayoutState> layoutReceiver;

    /// <summary>
    /// The layout of the library panel: its width and the state of each library's group.
    /// </summary>
    public class LayoutState
    {
      public int Width;
      public SavedGroupState[] Groups;
    }

    /// <summary>
    /// One library's group in the panel: the library's name, the group's size and whether it is expanded.
    /// </summary>
    public class SavedGroupState
    {
      public string Name;
      public int Size;
      public bool Expanded;
    }

    public LibraryManager( ILibraryCollection libraries , FacilityView view )
    {
      this.libraries = libraries;
      this.view = view;
      this.view.AddStateChangedHandler( this.OnDrawStateChanged );
    }

    /// <summary>
    /// The view the panel belongs to
    /// </summary>
    public FacilityView GetView()
    {
      return this.view;
    }

    /// <summary>
    /// The libraries the panel shows
    /// </summary>
    public ILibraryCollection GetLibraries()
    {
      return this.libraries;
    }

    /// <summary>
    /// Whether the panel shows its filter box
    /// </summary>
    public bool GetShowFilter()
    {
      return this.showFilter;
    }

    public void SetShowFilter( bool show )
    {
      this.showFilter = show;
    }

    /// <summary>
    /// An object pressed in the panel becomes the definition the view places next.
    /// </summary>
    public void SelectForPlacement( IExternalObject externalObject )
    {
      var definition = externalObject.ObjectDefinition;
      if ( definition != null )
      {
        this.view.SetPendingDefinition( definition );
      }
    }

    /// <summary>
    /// Subclasses the library object into the project, as the project's subclass-from-library command does.
    /// </summary>
    public void SubclassObject( IExternalObject externalObject )
    {
      this.view.v()?.SetCommandValue( DorvetecCommand.SubclassModelFromLibrary , externalObject.DragDropID );
    }

    /// <summary>
    /// Asks for a library to load, through the project's open-library command.
    /// </summary>
    public void OpenLibrary()
    {
      this.view.v()?.RunCommand( DorvetecCommand.OpenLibrary );
    }

    /// <summary>
    /// Unloads a library from the project's libraries.
    /// </summary>
    public void RemoveLibrary( ILibrary2 library )
    {
      (this.libraries as App.FunctionBases.LibraryManager)?.RemoveLibrary( library );
    }

    /// <summary>
    /// Whether the panel shows the library's deprecated objects; no value when the library has none.
    /// </summary>
    public bool? GetShowDeprecated( ILibrary2 library )
    {
      if ( !library.Objects.Any( item => item.ObjectDefinitionLibraryVisibility == LibraryVisibility.Deprecated ) )
      {
        return null;
      }

      bool show;
      return this.showDeprecated.TryGetValue( library , out show ) && show;
    }

    public void SetShowDeprecated( ILibrary2 library , bool show )
    {
      this.showDeprecated[library] = show;
    }

    /// <summary>
    /// The panel's layout, from the panel that provides it
    /// </summary>
    public LayoutState GetLayout()
    {
      return this.layoutProvider?.Invoke();
    }

    /// <summary>
    /// Hands a layout to the panel
    /// </summary>
    public void SetLayout( LayoutState layout )
    {
      this.layoutReceiver?.Invoke( layout );
    }

    public void AddDrawStateChangedHandler( Action<DrawingViewBase.DrawState> handler )
    {
      this.drawStateChanged = (Action<DrawingViewBase.DrawState>) Delegate.Combine( this.drawStateChanged , handler );
    }

    public void RemoveDrawStateChangedHandler( Action<DrawingViewBase.DrawState> handler )
    {
      this.drawStateChanged = (Action<DrawingViewBase.DrawState>) Delegate.Remove( this.drawStateChanged , handler );
    }

    public void SetLayoutProvider( Func<LayoutState> provider )
    {
      this.layoutProvider = provider;
    }

    public void RemoveLayoutProvider( Func<LayoutState> provider )
    {
      if ( this.layoutProvider == provider )
      {
        this.layoutProvider = null;
      }
    }

    public void SetLayoutReceiver( Action<LayoutState> receiver )
    {
      this.layoutReceiver = receiver;
    }

    public void RemoveLayoutReceiver( Action<LayoutState> receiver )
    {
      if ( this.layoutReceiver == receiver )
      {
        this.layoutReceiver = null;
      }
    }

    /// <summary>
    /// The view is closing: stop listening to it.
    /// </summary>
    public void Detach()
    {
      this.view.RemoveStateChangedHandler( this.OnDrawStateChanged );
    }

    private void OnDrawStateChanged( DrawingViewBase.DrawState state )
    {
      this.drawStateChanged?.Invoke( state );
    }
  }
}
