namespace App.Caching
{
    /// <summary>
    /// One entry of the SimBits page as listed under one of its categories: its shown name, its file,
    /// its description, its keywords and the category it is listed under.
    /// </summary>
    internal sealed class CatalogRow<TName, TFileName, TDescription, TKeywords, TCategory>
    {
        public CatalogRow(TName name, TFileName fileName, TDescription description, TKeywords keywords, TCategory category)
        {
            Name = name;
            FileName = fileName;
            Description = description;
            Keywords = keywords;
            Category = category;
        }

        public TName Name { get; }

        public TFileName FileName { get; }

        public TDescription Description { get; }

        public TKeywords Keywords { get; }

        public TCategory Category { get; }
    }
}
