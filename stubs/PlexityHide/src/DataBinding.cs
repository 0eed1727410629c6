// Stand-in for the PlexityHide GTP Gantt control library (PlexityHide.GTP), which no registry
// serves: reading the lists and item properties of the data sources the Gantt binds to.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace PlexityHide.GTP
{
   internal static class DataBinding
   {
      /// <summary>
      /// The list of a data source: the source itself, the list of an IListSource, or a table of
      /// a DataSet named by dataMember. Null when there is none.
      /// </summary>
      internal static IList ListOf( object dataSource, string dataMember )
      {
         if( dataSource is DataSet dataSet && !string.IsNullOrEmpty( dataMember ) && dataSet.Tables.Contains( dataMember ) )
            return dataSet.Tables[ dataMember ].DefaultView;
         if( dataSource is IListSource listSource )
            return listSource.GetList();
         return dataSource as IList;
      }

      /// <summary>
      /// The properties of the list's items: from ITypedList, else from the item type of a
      /// generic list, else from the first item.
      /// </summary>
      internal static PropertyDescriptorCollection PropertiesOf( IList list )
      {
         if( list is ITypedList typed )
            return typed.GetItemProperties( null );
         Type itemType = list.GetType().GetInterfaces()
            .Where( i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof( System.Collections.Generic.IList<> ) )
            .Select( i => i.GetGenericArguments()[ 0 ] )
            .FirstOrDefault();
         if( itemType != null && itemType != typeof( object ) )
            return TypeDescriptor.GetProperties( itemType );
         if( list.Count > 0 && list[ 0 ] != null )
            return TypeDescriptor.GetProperties( list[ 0 ] );
         return PropertyDescriptorCollection.Empty;
      }
   }
}
