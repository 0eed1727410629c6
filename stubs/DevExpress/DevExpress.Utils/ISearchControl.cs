// Stand-in for DevExpress Utils: the contract between a search box (ISearchControl) and the controls it filters
// (ISearchControlClient), the provider that turns the typed text into search information, and that information.
using System;

namespace DevExpress.Utils
{
    public interface ISearchControl
    {
        ISearchControlClient Client { get; set; }

        string SearchText { get; }

        void ClearFilter();
    }

    public interface ISearchControlClient
    {
        bool IsAttachedToSearchControl { get; }

        void SetSearchControl(ISearchControl searchControl);

        SearchControlProviderBase CreateSearchProvider();

        void ApplyFindFilter(SearchInfoBase searchInfo);
    }

    public class SearchControlQueryParamsEventArgs : EventArgs
    {
        public SearchControlQueryParamsEventArgs(string searchText)
        {
            SearchText = searchText ?? string.Empty;
        }

        public string SearchText { get; set; }
    }

    public abstract class SearchInfoBase
    {
        public virtual string SearchText => string.Empty;
    }

    public abstract class SearchControlProviderBase : IDisposable
    {
        public SearchInfoBase GetCriteriaInfo(SearchControlQueryParamsEventArgs args) => GetCriteriaInfoCore(args);

        protected abstract SearchInfoBase GetCriteriaInfoCore(SearchControlQueryParamsEventArgs args);

        protected virtual void DisposeCore() { }

        public void Dispose() => DisposeCore();
    }

    /// <summary>The search information of plain typed text.</summary>
    internal sealed class TextSearchInfo : SearchInfoBase
    {
        private readonly string text;

        public TextSearchInfo(string text)
        {
            this.text = text ?? string.Empty;
        }

        public override string SearchText => text;
    }
}
