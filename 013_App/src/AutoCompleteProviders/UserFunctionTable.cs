/*
 * Holds a named lookup table of (X, Fx) pairs for a facility model and evaluates it by
 * piecewise-linear interpolation. Entries stay in the binding list in insertion order, while
 * OnListChanged keeps a second copy sorted by X, and Interpolate walks that copy. Every list
 * change or property change also calls Update on the owning model. The same object serves the
 * property grid, the item tree and search, mostly by returning itself or its Name and Description.
 * WriteXml and ReadXml store the name, description and entries as a UserFunction element with
 * Entry children.
 */
namespace AutoCompleteProviders
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using System.Linq;

	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Xml;

	using GalteZa;

	using Dorvetec;

	using Engine;
	using App.Facility;
	using App.Model;
	using App.Memory;
	using AddInContexts;
	using AddInRegistry;
	using Csv;
	using Parsing;
	using PropertyGrid;
	using ValueProviders;

	/// <summary>
	/// A table of values used in user function lookups.
	/// </summary>
	internal class UserFunctionTable : BindingList<FunctionTableEntry>, IFunctionTable, IFunctionTableEntries, IDorvetecCollection<IFunctionTableEntry>, ITypedList, Dorvetec.IItemDescriptor, Dorvetec.IHasListData, IGridObject, INotifyPropertyChanged, IOwnershipCheck, ISearchable
	{
		// Equality comparer that I use to determine if two entries are the same for the purpose
		// of sorting.
		private class EntryEqualityComparer : IEqualityComparer<FunctionTableEntry>
		{
			/// <summary>
			/// Entries match on both X and Fx, and the hash below combines the same two fields, so
			/// matching entries hash alike.
			/// </summary>
			public bool Equals(FunctionTableEntry x, FunctionTableEntry y)
			{
				return x.X == y.X &&
					   x.Fx == y.Fx;
			}

			public int GetHashCode(FunctionTableEntry obj)
			{
				// XOR makes the hash symmetric, so an entry and one with its X and Fx swapped
				// share a hash.
				return obj.X.GetHashCode() ^ obj.Fx.GetHashCode();
			}
		}

		private const string TagName = "UserFunction";

		private FacilityModel _model;
		private string _name;
		private string _description;
		/// <summary>
		/// Holds the same entries as the list, ordered by X for Interpolate; only OnListChanged
		/// rebuilds or re-sorts it.
		/// </summary>
		private List<FunctionTableEntry> _sortedEntries = new List<FunctionTableEntry>();

		/// <summary>
		/// Construct empty instance.
		/// </summary>
		public UserFunctionTable( FacilityModel model )
		{
			_model = model;

			AllowNew = true;
			AllowEdit = true;
			AllowRemove = true;

			// The starting name comes from the model, seeded with "LookupTable"; ReadXml, Create
			// or the grid can rename the table afterwards.
			_name = _model.GetUniqueName( "LookupTable" );

		}

		/// <summary>
		/// Get reference to the model engine owns this function table.
		/// </summary>
		public FacilityModel GetOwner() { return _model; }

		/// <summary>
		/// Set reference to the model engine owns this function table.
		/// </summary>
		public void SetOwner( FacilityModel model )
		{
			_model = model;
		}

		/// <summary>
		/// Get or set the unique name of the function table.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				// Empty, null or already used names are ignored without an error. While this table
				// is in the model's list, setting its current name is ignored as well, because the
				// lookup finds the table itself. A model must be attached.
				if( String.IsNullOrEmpty( value ) )
					return; // silently fail

				if( _model.GetFunctionTables().FindByName( value ) != null )
					return; // silently fail

				string oldName = _name;
				_name = value;
				OnPropertyChanged( "Name" );

				// The model is told after the property event and gets the previous name, with the
				// new name already in place.
				_model.OnFunctionTableNameChanged( this, oldName );
			}
		}

		/// <summary>
		/// Get or set the description of the element for display purposes.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				OnPropertyChanged( "Description" );
			}
		}

		protected override void OnListChanged( ListChangedEventArgs e )
		{
			// Orders by X only; List.Sort is not stable, so entries with equal X may end up in any
			// relative order.
			Comparison<FunctionTableEntry> entryComparison = ( x, y ) => x.X.CompareTo( y.X );
			
			switch( e.ListChangedType )
			{
			case ListChangedType.ItemAdded:
				// An add only appends the new item and re-sorts. Deletes, item changes and resets
				// copy the whole list, since a deleted item can no longer be read from the list at
				// its old index.
				_sortedEntries.Add( this[e.NewIndex] );
				_sortedEntries.Sort( entryComparison );
				break;
			case ListChangedType.ItemDeleted:
				_sortedEntries = new List<FunctionTableEntry>( this );
				_sortedEntries.Sort( entryComparison );
				break;
			case ListChangedType.ItemChanged:
				// An edit to X can move an entry, and an entry may be replaced by index, so the
				// copy is rebuilt from the list and sorted again.
				_sortedEntries = new List<FunctionTableEntry>( this );
				_sortedEntries.Sort( entryComparison );
				break;
			case ListChangedType.Reset:
				_sortedEntries = new List<FunctionTableEntry>( this );
				_sortedEntries.Sort( entryComparison );
				break;
			}

			// Listeners get the event after the sorted copy is current, so a handler that
			// interpolates sees the new data; the model is updated last.
			base.OnListChanged( e );

			if( _model != null )
			{
				_model.Update( FacilityModel.ChangeKind.FunctionTables );
			}
		}

		/// <summary>
		/// Interpolates linearly over the sorted copy and clamps to the first or last Fx outside
		/// the X range. With entries (0,10), (2,20) and (4,40), argument -1 gives 10, 2 gives
		/// exactly 20, and 3 gives 20 + (40-20)*(3-2)/2 = 30. Argument 5 runs past the loop and
		/// returns 40, and an empty table gives 0.0.
		/// </summary>
		public double Interpolate( double argument )
		{

			double xd;
			double yd = 0.0;

			if( Count == 0 )
			{
				return 0.0;
			}

			double x0 = _sortedEntries[0].X;
			double y0 = _sortedEntries[0].Fx;

			if( argument <= x0 )
			{
				return y0;
			}

			// Walks forward, keeping the previous point in x0 and y0, so the first X above the
			// argument closes the bracketing interval.
			for( int i = 1; i < Count; i++ )
			{
				xd = _sortedEntries[i].X;
				yd = _sortedEntries[i].Fx;

				if( argument == xd )
				{
					return yd;
				}

				if( argument < xd )
				{
					double dx = xd - x0;
					if( dx > 0.0 )
					{
						return y0 + ( yd - y0 ) * ( argument - x0 ) / dx;
					}
					else
					{
						return y0;
					}
				}

				x0 = xd;
				y0 = yd;
			}

			// Reached when the argument is above every X, or when it is NaN, since all its
			// comparisons are false; yd then holds the last Fx.
			return yd;
		}

		#region IItemDescriptor implementation
		public PropertyDescriptorCollection GetItemProperties( PropertyDescriptor[]? listAccessors )
		{
			// Grid columns describe FunctionTableEntry, the item type, not the table itself.
			return TypeDescriptor.GetProperties( typeof( FunctionTableEntry ) );
		}

		public string GetListName( PropertyDescriptor[]? listAccessors )
		{
			return "FunctionEntries";
		}

		public object Item
		{
			get { return this; }
		}

		public string Group
		{
			get { return "Lookup Tables"; }
		}

		public int GroupImportance
		{
			get { return 0; }
		}

		public string DisplayName
		{
			get { return Name; }
		}

		public string ObjectType
		{
			get { return ResourceStrings.FunctionTableClassName(); }
		}

		public string Category
		{
			get { return null; }
		}

		public int IconIndex
		{
			get { return 0; }
		}

		public Image Icon { get { return null; } }

		public int StateIconIndex
		{
			get { return 0; }
		}

		public string Summary { get { return null; } }

		public void Rename( string newName )
		{
			Name = newName;
		}

		/// <summary>
		/// Checks the name's syntax first. The model's identifier check is skipped when the name
		/// equals the current one under NameComparer, so renaming a table to its own name passes.
		/// </summary>
		public bool CanRenameTo( string name, ref string message )
		{
			if( !NameValidator.TryValidateName( name, ref message ) )
				return false;

			if( !NameComparer.AreEqual( name, Name ) && !_model.IsValidIdentifier( name, ref message ) )
				return false;

			return true;
		}

		public IBindingList ListData
		{
			get { return this; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}
		#endregion

		#region IHasPropertyItemList implementation

		public string GetGridObjectClassName()
		{
			return ResourceStrings.FunctionTableClassName();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.FunctionTableClassDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return Name;
		}

		public GridItemList GetGridPropertyItemList( GridItemList properties, PropertyGridContext context )
		{
			PropertyGridItem generalCategory = properties.AddCategory( ResourceStrings.GeneralCategory() );
			// The Name row writes through the Name setter and validates with CanRenameTo, so grid
			// edits follow the same rules as Rename.
			properties.Add( new PropertyGridItem( ResourceStrings.NameName(), generalCategory, Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.NameDescription(), new GridPropertyBase<string>( () => { return Name; }, x => Name = x, CanRenameTo ) ) );
			properties.Add( new PropertyGridItem( ResourceStrings.DescriptionName(), generalCategory, Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.DescriptionDescription(), new GridPropertyBase<string>( () => { return Description; }, x => Description = x ) ) );

			return properties;
		}
		#endregion

		private void OnPropertyChanged( string name )
		{
			if( PropertyChanged != null )
			{
				PropertyChanged( this, new PropertyChangedEventArgs( name ) );
			}
			if( _model != null )
			{
				_model.Update( FacilityModel.ChangeKind.FunctionTables );
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsOwnedBy( PropertyGridContext context )
		{
			// True only when the given context is this table's model; the collection's WriteXml
			// and SubmitToSearch rely on this.
			return _model == context;
		}

		public void WriteXml( XmlWriter writer )
		{
			writer.WriteStartElement( TagName );

			XmlHelper.StoreAttribute( writer, "Name", this.Name );
			// The Description attribute is left out when empty, and ReadXml leaves Description
			// unchanged when the attribute is missing.
			if( !String.IsNullOrEmpty( this.Description ) )
				XmlHelper.StoreAttribute( writer, "Description", this.Description );

			// Entries are written in list order, not sorted order, and use the invariant culture
			// so the decimal separator does not depend on the machine's locale; ReadXml parses
			// with the same culture.
			foreach( FunctionTableEntry entry in this )
			{
				writer.WriteStartElement( "Entry" );
				XmlHelper.StoreAttribute( writer, "Argument", entry.X.ToString( CultureInfo.InvariantCulture ) );
				XmlHelper.StoreAttribute( writer, "Value", entry.Fx.ToString( CultureInfo.InvariantCulture ) );
				writer.WriteEndElement(); // Entry
			}

			writer.WriteEndElement(); // UserFunction
		}

		public bool ReadXml( XmlReader reader, LoadContext context )
		{
			return XmlHelper.HandleElement( reader, TagName,
				( innerReader ) =>
				{
					string name = innerReader.GetAttribute( "Name" );
					if( !String.IsNullOrEmpty( name ) && !NameComparer.AreEqual( name, this.Name ) )
					{
						// On paste, the stored name is passed through the owner's GetUniqueName.
						// Other loads keep the stored name as it is, and the Name setter drops it
						// if another table already uses it.
						if( GetOwner() != null && context.GetFormat() == LoadContext.ExperimentFormat.Paste )
							this.Name = GetOwner().GetUniqueName( name, false );
						else
							this.Name = name;
					}

					string desc = innerReader.GetAttribute( "Description" );
					if( !String.IsNullOrEmpty( desc ) )
						this.Description = desc;
				},
				( innerReader ) =>
				{
					return (
						XmlHelper.HandleElement( innerReader, "Entry",
							( InnerEntryReader ) =>
							{
								string arg = InnerEntryReader.GetAttribute( "Argument" );
								string val = InnerEntryReader.GetAttribute( "Value" );
								// Entries missing either attribute, or holding text that does not
								// parse as a number, are skipped. Each accepted entry goes through
								// Add, so the sorted copy and the model are updated once per
								// entry.
								if( !String.IsNullOrEmpty( arg ) && !String.IsNullOrEmpty( val ) )
								{
									double d_arg = 0.0;
									double d_val = 0.0;

									if( Double.TryParse( arg, NumberStyles.Any, CultureInfo.InvariantCulture, out d_arg ) &&
										Double.TryParse( val, NumberStyles.Any, CultureInfo.InvariantCulture, out d_val ) )
									{

										this.Add( new FunctionTableEntry() { X = d_arg, Fx = d_val } );
									}
								}
							},
							null
						)
					);
				}
			);
		}

		public static UserFunctionTable Load( XmlReader reader, LoadContext context, FacilityModel model )
		{
			if( reader.Name == TagName )
			{
				// The table joins the model's collection before its contents are read, so during
				// ReadXml the Name setter's duplicate check already sees it in the list.
				UserFunctionTable ft = model.GetFunctionTables().AddNew();
				ft.ReadXml( reader, context );
				return ft;
			}
			// Null means the reader is not on a UserFunction element.
			return null;
		}

		public IFunctionTableEntries Entries
		{
			get { return this; }
		}

		IFunctionTableEntry IDorvetecCollection<IFunctionTableEntry>.this[int index]
		{
			// The index follows list order, not the X-sorted order that Interpolate uses.
			get { return Items[index]; }
		}

		IEnumerator<IFunctionTableEntry> IEnumerable<IFunctionTableEntry>.GetEnumerator()
		{
			return new CastEnumerator<FunctionTableEntry, IFunctionTableEntry>( Items );
		}

		#region ISearchable implementation

		public string ProjectItemName()
		{
			return _model.Runtime.Name;
		}

		public string ItemName()
		{
			return Name;
		}

		public string ItemTypeName()
		{
			return GetGridObjectClassName();
		}

		public string GetNameForKey( object key )
		{
			// Keys are compared by reference, since key is typed object; any other key gives null.
			if( key == SearchKeys.Name )
				return "Name";
			if( key == SearchKeys.Description )
				return "Description";
			return null;
		}

		public string GetDisplayNameForKey( object key )
		{
			if( key == SearchKeys.Name )
				return "Name";
			if( key == SearchKeys.Description )
				return "Description";
			return null;
		}

		public string SearchableValueFor( object key )
		{
			if( key == SearchKeys.Name )
				return Name;
			if( key == SearchKeys.Description )
				return Description;
			return null;
		}

		public void SubmitToSearch( ISearchSink sink, ExperimentRunner runner )
		{
			sink.SetSearchItem( this, SearchKeys.Name, runner );
			// Name is always submitted, but Description only when the runner's model owns this
			// table.
			if( IsOwnedBy( runner.GetModel() ) )
				sink.SetSearchItem( this, SearchKeys.Description, runner );
		}

		#endregion
	}
}
