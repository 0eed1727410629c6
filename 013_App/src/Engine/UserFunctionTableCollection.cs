/*
 * Keeps one facility model's function tables as a binding list and passes every insert, removal
 * and replacement on to that model. Tables are created through AddNew, which builds each with the
 * model and adds it, so InsertItem registers it as a child entry. RemoveItem raises a change event
 * for the departing table before removing it, then notifies the model. Name lookups use
 * NameComparer. WriteXml and ReadXml wrap the tables in a UserFunctions element, and WriteXml
 * writes only the tables the model owns.
 */
namespace Engine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using System.ComponentModel;
	using GalteZa;

	using Dorvetec;

	using AutoCompleteProviders;
	using App.Facility;
	using App.Support2;
	using AddInContexts;
	using Csv;
	using Parsing;

	/// <summary>
	/// Binding list of UserFunctionTable objects.
	/// </summary>
	internal class UserFunctionTableCollection : BindingList<UserFunctionTable>, IFunctionTables
	{
		private const string TagName = "UserFunctions";

		private FacilityModel _model;

		/// <summary>
		/// Construct empty list.
		/// </summary>
		public UserFunctionTableCollection( FacilityModel model )
		{
			_model = model;
		}

		private FacilityModel GetModel()
		{
			return _model;
		}

		/// <summary>
		/// Get function table by name.
		/// </summary>
		public UserFunctionTable FindByName( string name )
		{
			// Returns the first match in list order, or null when none matches.
			foreach( UserFunctionTable ft in this )
			{
				if( NameComparer.AreEqual( name, ft.Name ) )
				{
					return ft;
				}
			}
			return null;
		}

		/// <summary>
		/// Get an IEnumerable for all the function tables in the list
		/// </summary>
		public IEnumerable<UserFunctionTable> FilterByName( string name )
		{
			// A deferred query: it runs when enumerated, reflects the list at that time, and
			// yields every table whose name matches, not just the first.
			return from table in this.Items where NameComparer.AreEqual( name, table.Name ) select table;
		}

		public IEnumerable<UserFunctionTable> FindAllByName( string name )
		{
			return FilterByName( name );
		}

		#region BindingList overrides
		
		protected override object AddNewCore()
		{
			// Add goes through InsertItem, so the model learns of the new table before AddNew
			// returns it.
			UserFunctionTable newTable = new UserFunctionTable( _model );
			Add( newTable );
			return newTable;
		}

		protected override void InsertItem( int index, UserFunctionTable item )
		{
			base.InsertItem( index, item );

			_model.InsertChildEntry( item, index );
		}

		protected override void RemoveItem( int index )
		{
			UserFunctionTable oldItem = this[index];

			// The event is raised while the table is still at its index, so listeners can read it
			// there; the model is notified only after the removal.
			this.OnListChanged( new ListItemChangedArgs( oldItem, index ) );

			base.RemoveItem( index );

			_model.NotifyChildRemoved( oldItem );
		}

		public void ReplaceAt( int index, UserFunctionTable item )
		{
			UserFunctionTable oldValue = this[index];
			// Replacing a table with the same instance does nothing, so neither the list events
			// nor the model's replace notice fire.
			if( !Object.ReferenceEquals( oldValue, item ) )
			{
				this[index] = item;

				_model.ReplaceChildEntry( index, oldValue, item );
			}
		}

		public void Replace( int index, UserFunctionTable item )
		{
			ReplaceAt( index, item );
		}

		#endregion

		internal void WriteXml( XmlWriter writer )
		{
			// The wrapper is written whenever the list is non-empty, even if no table passes the
			// ownership check; in that case the UserFunctions element is empty.
			if( this.Count > 0 )
			{
				writer.WriteStartElement( TagName );

				foreach( UserFunctionTable ft in this.Items )
				{
					if( ft.IsOwnedBy( _model ) )
					{
						ft.WriteXml( writer );
					}
				}

				writer.WriteEndElement(); // UserFunctions
			}
		}

		public bool ReadXml( XmlReader reader, LoadContext context )
		{
			return XmlHelper.HandleElement( reader, TagName, null,
				( innerReader ) => 
				{
					if( UserFunctionTable.Load( reader, context, _model ) != null )
						return true;
					return false;
				}
			);
		}

		#region IFunctionTables Members

		public IFunctionTable this[string name]
		{
			get
			{
				// Null or empty names throw instead of returning null; a name that matches no
				// table returns null.
				if( name == null ) throw new ArgumentNullException( "name" );
				if( name.Length == 0 ) throw new ArgumentException( NameValidator.EmptyNameMessage, "name" );

				foreach( UserFunctionTable item in Items )
				{
					if( NameComparer.AreEqual( name, item.Name ) )
						return item;
				}

				return null;
			}
		}

		IFunctionTable IDorvetecCollection<IFunctionTable>.this[int index]
		{
			get { return Items[index]; }
		}

		IEnumerator<IFunctionTable> IEnumerable<IFunctionTable>.GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		public IFunctionTable Create( string name )
		{
			// Return null if string is invalid
			if( !string.IsNullOrEmpty( name ) )
			{
				// A given name is validated and checked for duplicates before the table exists, so
				// a bad name throws without leaving a new table in the list. A null or empty name
				// keeps the name the constructor generated.
				string errorMessage = null;
				if( !NameValidator.TryValidateName( name, ref errorMessage ) )
					throw new ArgumentException( errorMessage );
				if( ( (INamedDorvetecCollection<IFunctionTable>)this )[name] != null )
					throw new ArgumentException( string.Format( ResourceStrings.FunctionTableWithThatNameAlreadyExists(), name ) );
			}

			UserFunctionTable ft = AddNew();
			if( !string.IsNullOrEmpty( name ) )
				ft.Name = name;
			return ft;
		}

		public IFunctionTable Create()
		{
			return AddNew();
		}

		public bool Remove( IFunctionTable item )
		{
			if( null == item )
				throw new ArgumentNullException();

			// Only this collection's own table type can be removed; any other implementation
			// throws rather than returning false.
			UserFunctionTable userFunctionTable = item as UserFunctionTable;
			if( null == userFunctionTable )
				throw new InvalidOperationException();

			return base.Remove( userFunctionTable );
		}

		void IMutableDorvetecCollection<IFunctionTable>.RemoveAt( int index )
		{
			RemoveAt( index );
		}

		void IMutableDorvetecCollection<IFunctionTable>.RemoveRange( int index, int count )
		{
			if( index < 0 )
				throw new ArgumentOutOfRangeException( "index" );
			if( count < 0 )
				throw new ArgumentOutOfRangeException( "count" );
			if( index + count > this.Count )
				throw new ArgumentException( "index and count do not denote a valid range within the collection" );

			// Removes at the same index count times, because later items shift down; index 2 and
			// count 3 on six tables removes the original third, fourth and fifth.
			for( int i = 0; i < count; i++ )
				RemoveAt( index );
		}

		#endregion
	}
}
