namespace PropertyGrid
{
    using System.Collections.Generic;
    using Csv;

    /// <summary>
    /// The rows an object gives the property grid, in order: its categories and the properties under
    /// them. Categories are found (or added once) by name.
    /// </summary>
    internal class GridItemList : List<PropertyGridItem>
    {
        /// <summary>The first item with this name (categories included), or null.</summary>
        public PropertyGridItem Find(string name)
        {
            return Find(item => NameComparer.AreEqual(item.Name, name));
        }

        public PropertyGridItem FindByName(string name) => Find(name);

        /// <summary>The top-level category with this name, or null.</summary>
        public PropertyGridItem GetCategory(string name)
        {
            return Find(item => item.IsCategory && item.GetParent() == null && NameComparer.AreEqual(item.Name, name));
        }

        /// <summary>Adds a top-level category with this name (or returns the one already there).</summary>
        public PropertyGridItem AddCategory(string name)
        {
            PropertyGridItem category = GetCategory(name);
            if (category == null)
            {
                category = PropertyGridItem.A(name);
                Add(category);
            }
            return category;
        }

        public PropertyGridItem A(string name) => AddCategory(name);

        /// <summary>The items directly under the given item.</summary>
        public IEnumerable<PropertyGridItem> GetChildren(PropertyGridItem parent)
        {
            foreach (PropertyGridItem item in this)
            {
                if (ReferenceEquals(item.GetParent(), parent))
                    yield return item;
            }
        }
    }
}
