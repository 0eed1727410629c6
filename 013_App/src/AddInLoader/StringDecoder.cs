namespace AddInLoader
{
  /// <summary>
  /// Holds the hidden key-usage value that a signer's certificate must carry. The hidden value is in
  /// no file of the tree and none is put in its place, so no key usage matches it.
  /// </summary>
  internal static class StringDecoder
  {
    public static string Value()
    {
      return null;
    }
  }
}
