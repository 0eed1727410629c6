/*
 * Supplies the search control's provider: each query's arguments are wrapped in a
 * CriteriaSearchInfo, whose SearchText reads the text from those arguments and falls back to an
 * empty string when they are null.
 */
using DevExpress.Utils;

namespace App.Views
{
    class SearchProvider : SearchControlProviderBase
    {
        public SearchProvider()
        {
        }

        /// <summary>
        /// The provider holds no resources of its own, so there is nothing to release here.
        /// </summary>
        protected override void DisposeCore()
        {
        }

        protected override DevExpress.Utils.SearchInfoBase GetCriteriaInfoCore( DevExpress.Utils.SearchControlQueryParamsEventArgs args)
        {
            return new CriteriaSearchInfo( args );
        }
    }

    class CriteriaSearchInfo : DevExpress.Utils.SearchInfoBase
    {
        SearchControlQueryParamsEventArgs _searchControlArgs;

        public CriteriaSearchInfo( SearchControlQueryParamsEventArgs searchControlArgs )
        {
            this._searchControlArgs = searchControlArgs;
        }

        public override string SearchText
        {
            get 
            {
                if( this._searchControlArgs != null )
                    return this._searchControlArgs.SearchText;

                return string.Empty;
            }
        }
    }
}
