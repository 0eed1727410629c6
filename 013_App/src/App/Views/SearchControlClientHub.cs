using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils;

namespace App.Views
{
    /// <summary>
    /// Passes the filter of a search control on to all registered clients
    /// </summary>
	class SearchControlClientHub : ISearchControlClient
	{
        DevExpress.Utils.ISearchControl _SearchControl = null;
        
        // use a hashset for extremely quick add and removal times.
        readonly HashSet<ISearchControlClient> _clients = new HashSet<ISearchControlClient>();

        public SearchControlClientHub()
        {

        }

        /// <summary>
        /// Add a client to the client list
        /// </summary>
        /// <param name="client"></param>
        public void AddClient( ISearchControlClient client )
        {
            // Adding a client that is already registered does nothing, so each client is notified
            // once per filter.
            this._clients.Add( client );
        }

        /// <summary>
        /// Remove a client from the client list.
        /// </summary>
        /// <param name="client"></param>
        public void RemoveClient( ISearchControlClient client )
        {
            // HashSet.Remove already does nothing for an absent client, so removing an unknown or
            // already removed client is harmless.
            if( this._clients.Contains( client ) )
                this._clients.Remove( client );
        }

        #region ISearchControlClient Members

        /// <summary>
        /// Apply the find filter. This includes passing the filter along to all registered clients.
        /// </summary>
        /// <param name="filterInfo"></param>
        public void ApplyFindFilter( DevExpress.Utils.SearchInfoBase filterInfo )
        {
            // Every client receives the same filter object, including null, and the order in which
            // clients are visited is not defined.
            foreach( ISearchControlClient cl in this._clients )
                cl.ApplyFindFilter( filterInfo );
        }

        public SearchControlProviderBase CreateSearchProvider()
        {
            return new SearchProvider();
        }

        public void SetSearchControl( DevExpress.Utils.ISearchControl searchControl )
        {
            this._SearchControl = searchControl;
            // Sending a null filter right after attaching clears any filter the registered clients
            // still hold from an earlier search control.
            this.ApplyFindFilter( null );
        }

        #endregion

        #region ISearchControlClient Members
        public bool IsAttachedToSearchControl
        {
            get 
            {
                // Stays true after SetSearchControl(null) is the only way back to detached.
                return _SearchControl != null;
            }
        }
        #endregion
    }
}
