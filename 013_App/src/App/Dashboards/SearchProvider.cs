/*
 * Builds one search info per query that only reports its search text; the provider holds nothing
 * to dispose.
 */
using DevExpress.Utils;

namespace App.Dashboards;

internal class SearchProvider : SearchControlProviderBase
{
  public SearchProvider()
  {
  }
  protected override void DisposeCore()
  {
  }
  protected override SearchInfoBase GetCriteriaInfoCore(SearchControlQueryParamsEventArgs queryParams)
  {
    return new SearchInfo(queryParams);
  }
}

internal class SearchInfo : SearchInfoBase
{
  private SearchControlQueryParamsEventArgs queryParams;
  public SearchInfo(SearchControlQueryParamsEventArgs queryParams)
  {
    this.queryParams = queryParams;
  }
  /// <summary>
  /// Null query params yield empty search text instead of throwing.
  /// </summary>
  public override string SearchText => (queryParams != null ? queryParams.SearchText : string.Empty);
}
