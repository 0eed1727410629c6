extern alias DorvetecApp;

using System.Collections.Generic;
using System.Linq;
using Xunit;
using ListSynchronizer = DorvetecApp::Resources.ListSynchronizer;

namespace Dorvetec.Tests.Model
{
    public class ListFollowTests
    {
        private sealed class Item
        {
            public string Name;
            public string Owner;
        }

        private static List<Item> Items(string owner, params string[] names) => names.Select(name => new Item { Name = name, Owner = owner }).ToList();

        [Fact]
        public void A_derived_list_takes_the_new_base_items_in_the_new_order_and_keeps_its_own_after_them()
        {
            List<Item> oldBase = Items("old", "Pallet", "Box", "Crate");
            List<Item> newBase = Items("new", "Crate", "Pallet", "Drum");
            // The derived model's list starts with the old base's items and ends with one of its own.
            List<Item> derived = new List<Item>(oldBase);
            derived.Add(new Item { Name = "Cart", Owner = "derived" });

            ListSynchronizer.Synchronize(oldBase, newBase, list => list.Count, (list, index) => list[index],
                (index, item) => derived.Insert(index, item),
                (from, to) => { Item moved = derived[from]; derived.RemoveAt(from); derived.Insert(to, moved); },
                (x, y) => string.CompareOrdinal(x.Name, y.Name),
                index => derived.RemoveAt(index),
                (item, index) => derived[index] = item,
                list => { });

            Assert.Equal(new[] { "Crate", "Pallet", "Drum", "Cart" }, derived.Select(item => item.Name));
            Assert.Equal(new[] { "new", "new", "new", "derived" }, derived.Select(item => item.Owner));
        }
    }
}
