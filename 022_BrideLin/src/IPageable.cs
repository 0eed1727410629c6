namespace BrideLin;

/// <summary>
/// Paging parameters for queries that return lists.
/// </summary>
public interface IPageable
{
    int PageSize { get; set; }
    int PageOffset { get; set; }
}
