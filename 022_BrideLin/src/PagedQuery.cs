/*
 * Base for queries with paging fields, plus a fluent helper that sets page size and offset and
 * returns the same object.
 */
namespace BrideLin
{
	public abstract	class PagedQuery<T> : IQuery<T>, IPageable
	{
		public abstract PermissionEnum RequiredPermission { get; }

		public int PageSize { get; set; }
		public int PageOffset { get; set; }
	}

	public static class PagedQueryExt
	{
		public static T ForPage<T>(this T @this, int pgSz, int pgOfs)
			where T : IPageable
		{
			@this.PageSize = pgSz;
			@this.PageOffset = pgOfs;

			return @this;
		}
	}
}
