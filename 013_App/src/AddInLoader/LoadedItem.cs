/*
 * A read-only value pair: a loaded add-in instance and the permission flag fixed when it was
 * created.
 */
namespace AddInLoader
{
  internal readonly struct LoadedItem<T0>
  {
    private readonly T0 item;
    private readonly bool isPermitted;

    public LoadedItem(T0 add_in, bool is_trusted)
    {
      item = add_in;
      isPermitted = is_trusted;
    }

    public T0 Value
    {
      get { return item; }
    }

    public bool IsPermitted
    {
      get { return isPermitted; }
    }
  }
}
