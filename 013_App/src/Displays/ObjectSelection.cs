/*
 * Keeps an ordered set of symbol objects for one external item, tracks which one is selected, and
 * keeps them in step with the symbol the item names. A change event from the item triggers a
 * refresh that moves objects from the old symbol onto the new one. Between BeginSuspend and
 * EndSuspend such refreshes are only flagged, then run once at the end. Removing and inserting by
 * index let a caller take out the selected object and later put it back in place.
 */
using ChangeKind = AgentPopulations.ChangeKind;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AddInContexts;
using AgentPopulations;
using App.Adapters;
using App.Drawing;
using App.Facility;
using App.Model;
using App.ResourceLocations;
using App.Tokens;
using Presentation;
using PropertyGrid;
using Dorvetec;
using AldaLix;
using ValueProviders;

namespace Displays
{
	// Holds the symbol objects shown for an external item and tracks which one is selected.
	internal class ObjectSelection : ChangeKind, IDisposable
	{
		private readonly FacilityModel facility;
		private readonly ExternalInfo externalInfo;
		private IStaticSymbol selectedObject;
		/// <summary>
		/// The symbol last read from the external item; new default objects use it, and
		/// UpdateSymbolReferences compares objects against its earlier value.
		/// </summary>
		private SymbolDefinition currentSymbol;
		private readonly GridObjectAdapter gridObject;
		/// <summary>
		/// Set when a change arrives while updates are suspended, so the refresh is done later by
		/// EndSuspend, and its symbol update is done early by AddObjectFrom.
		/// </summary>
		private bool refreshPending;
		private readonly List<IStaticSymbol> objects = new List<IStaticSymbol>();
		private readonly UpdateLock updateLock = new UpdateLock( null );

		public ObjectSelection( FacilityModel iFacility, ExternalInfo iExternalInfo ) : base( null, iFacility.HXo )
		{
			facility = iFacility;
			externalInfo = iExternalInfo;
			gridObject = new GridObjectAdapter( externalInfo );
			( (ChangeKind) externalInfo ).A( new EventHandler<GraphChangedEventArgs>( OnExternalInfoChanged ) );
			// The symbol is read before the default object is added because CreateDefaultObject
			// builds from currentSymbol.
			UpdateCurrentSymbol();
			AddDefaultObject();
		}

		private void UpdateCurrentSymbol()
		{
			currentSymbol = externalInfo.BW();
		}

		public override bool SelectedObjectsCanBeDeleted
		{
			get { return false; }
		}

		public override bool SelectedObjectsCanBeMoved
		{
			get { return false; }
		}

		public override bool SelectedObjectsCanBeResized
		{
			get { return true; }
		}

		public IGridObject GridObject
		{
			get { return gridObject; }
		}

		protected override IGridObject DefaultSelectedObject
		{
			get { return gridObject; }
		}

		public override FacilityModel SelectionContext
		{
			get { return ( (ObjectHost) externalInfo ).X(); }
		}

		private void OnExternalInfoChanged( object iSender, GraphChangedEventArgs iArgs )
		{
			// While suspended, only flag the change; EndSuspend runs the single refresh.
			if ( updateLock.A() )
			{
				refreshPending = true;
				return;
			}
			Refresh();
		}

		private void Refresh()
		{
			refreshPending = false;
			UpdateSymbolReferences();
			NotifyChanged( (IDisplayContainer) selectedObject, ChangeKind.EfD, true );
		}

		private void UpdateSymbolReferences()
		{
			// Only objects still pointing at the old symbol, compared by reference, are moved to
			// the new one; objects given some other symbol keep it.
			SymbolDefinition previousSymbol = currentSymbol;
			UpdateCurrentSymbol();
			if ( currentSymbol != null )
			{
				currentSymbol.ClearBounds();
			}
			foreach ( IStaticSymbol symbolObject in objects )
			{
				if ( ReferenceEquals( symbolObject.Hzm, previousSymbol ) )
				{
					symbolObject.B( currentSymbol );
				}
			}
		}

		public IStaticSymbol AddDefaultObject()
		{
			return AddObjectFrom( CreateDefaultObject );
		}

		public IStaticSymbol AddObjectFrom( Func<IStaticSymbol> iCreate )
		{
			Deselect();
			// Applies a flagged symbol change before building, so the new object gets the current
			// symbol rather than a stale one; the flag stays set for the later refresh.
			if ( refreshPending )
			{
				UpdateSymbolReferences();
			}
			IStaticSymbol created = iCreate();
			created.f( true );
			IStaticSymbol added = A( created, false );
			objects.Add( added );
			selectedObject = added;
			return added;
		}

		internal void Clear()
		{
			Deselect();
			objects.Clear();
			selectedObject = null;
		}

		private void Deselect()
		{
			if ( selectedObject != null )
			{
				B( (IDisplayContainer) selectedObject, RemoveKind.EFX );
			}
		}

		public void SelectObject( IStaticSymbol iObject )
		{
			Deselect();
			selectedObject = iObject;
			if ( selectedObject != null )
			{
				base.A( (IDisplayContainer) selectedObject, (RemovalState) null );
			}
		}

		public bool HasMultipleObjects
		{
			get { return objects.Count > 1; }
		}

		public Tuple<IStaticSymbol, int> RemoveSelectedObject()
		{
			// The last object is never removed; the null and -1 returned make InsertObjectAt do
			// nothing when the pair is passed back.
			if ( objects.Count == 1 )
			{
				return Tuple.Create( (IStaticSymbol) null, -1 );
			}
			IStaticSymbol removedObject = selectedObject;
			int removedIndex = objects.IndexOf( selectedObject );
			objects.RemoveAt( removedIndex );
			// Selects the object that moved into the removed slot, or the new last one: with three
			// objects, removing index 2 leaves two and selects index min(1, 2) = 1.
			int nextIndex = Math.Min( objects.Count - 1, removedIndex );
			IStaticSymbol nextObject = objects[nextIndex];
			SelectObject( nextObject );
			return Tuple.Create( removedObject, removedIndex );
		}

		public void InsertObjectAt( IStaticSymbol iObject, int iIndex )
		{
			if ( iObject == null )
			{
				return;
			}
			objects.Insert( iIndex, iObject );
			SelectObject( iObject );
		}

		public IEnumerable<IStaticSymbol> Objects
		{
			get { return objects; }
		}

		public IStaticSymbol SelectedObject
		{
			get { return selectedObject; }
		}

		// Short names callers use: o the selected object, O the objects, A selects one.
		public IStaticSymbol o() => SelectedObject;

		public new IEnumerable<IStaticSymbol> O() => Objects;

		public void A( IStaticSymbol iObject ) => SelectObject( iObject );

		internal void BeginSuspend()
		{
			updateLock.Take();
		}

		internal void EndSuspend()
		{
			updateLock.B();
			// Refreshes only if A() now reports false and a change was flagged meanwhile, so
			// several changes collapse into one refresh.
			if ( !updateLock.A() && refreshPending )
			{
				Refresh();
			}
		}

		public void Dispose()
		{
			( (ChangeKind) externalInfo ).a( new EventHandler<GraphChangedEventArgs>( OnExternalInfoChanged ) );
		}

		private IStaticSymbol CreateDefaultObject()
		{
			return new IStaticSymbol( Vector3.ZERO, currentSymbol, this, base.C() );
		}

		// Shows the external item's properties in the property grid.
		private class GridObjectAdapter : IGridObject, INotifyPropertyChanged
		{
			private readonly ExternalInfo info;

			public event PropertyChangedEventHandler PropertyChanged;

			public GridObjectAdapter( ExternalInfo iInfo )
			{
				info = iInfo;
			}

			public string GetGridObjectClassName()
			{
				return BitmapFactory.t();
			}

			public string GetGridObjectDescription()
			{
				return string.Empty;
			}

			public string GetGridObjectInstanceName()
			{
				return string.Empty;
			}

			public GridItemList GetGridPropertyItemList( GridItemList iItems, PropertyGridContext iContext )
			{
				PropertyGridItem category = iItems.AddCategory( ResourceStrings.cr() );
				category.A( true );
				// The one property shows the item's symbol name, reads it through GetValue, writes
				// edits through SetSymbolName and takes GetDefaultValue as its default.
				iItems.Add( new PropertyGridItem( BitmapFactory.ak(), category, info.aL(), string.Empty,
					PropertyGridFeel.editWithAutoCompleteNoForeignEntries, BitmapFactory.aL(),
					new GridPropertyBase<string>( GetValue, SetValue, null, null, GetDefaultValue, null, null, null, null ) ) );
				return iItems;
			}

			private string GetValue()
			{
				return info.aL();
			}

			private void SetValue( string iValue )
			{
				info.SetSymbolName( iValue );
			}

			private string GetDefaultValue()
			{
				return info.aw();
			}
		}
	}
}
