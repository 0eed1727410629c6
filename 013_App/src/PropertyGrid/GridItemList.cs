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

        public PropertyGridItem FindItem(string name) => Find(name);

        /// <summary>The top-level category with this name, added when the list has none yet (its callers put their items under it).</summary>
        public PropertyGridItem GetCategory(string name) => AddCategory(name);

        /// <summary>Adds a top-level category with this name (or returns the one already there).</summary>
        public PropertyGridItem AddCategory(string name)
        {
            PropertyGridItem category = Find(item => item.IsCategory && item.GetParent() == null && NameComparer.AreEqual(item.Name, name));
            if (category == null)
            {
                category = PropertyGridItem.A(name);
                Add(category);
            }
            return category;
        }

        public PropertyGridItem FindCategory(string name) => GetCategory(name);

        public PropertyGridItem AddDefaultOwner(string name) => AddCategory(name);

        /// <summary>
        /// Orders the items so that each one comes after its parent (the grid adds a row under its
        /// parent's row, which must be there already); the order is otherwise kept.
        /// </summary>
        public void Arrange()
        {
            var members = new HashSet<PropertyGridItem>(this);
            var placed = new HashSet<PropertyGridItem>();
            var arranged = new List<PropertyGridItem>(Count);
            var chain = new Stack<PropertyGridItem>();
            foreach (PropertyGridItem item in this)
            {
                for (PropertyGridItem current = item; current != null && members.Contains(current) && !placed.Contains(current); current = current.GetParent())
                    chain.Push(current);
                while (chain.Count > 0)
                {
                    PropertyGridItem next = chain.Pop();
                    placed.Add(next);
                    arranged.Add(next);
                }
            }
            Clear();
            AddRange(arranged);
        }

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
