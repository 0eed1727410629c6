extern alias DorvetecApp;

using System.ComponentModel;
using System.Linq;
using Xunit;
using DescriptorBindingList = DorvetecApp::App.ListViews.DescriptorBindingList;

namespace Dorvetec.Tests.Model
{
    public class DescriptorListTests
    {
        [Fact]
        public void An_item_added_to_or_removed_from_a_later_list_moves_its_entry_after_the_items_of_the_lists_before_it()
        {
            var states = new BindingList<string> { "Idle", "Busy" };
            var events = new BindingList<string> { "Arrive" };
            var entries = new DescriptorBindingList(null, null, new IBindingList[] { states, events });

            events.Insert(0, "Leave");
            Assert.Equal(new object[] { "Idle", "Busy", "Leave", "Arrive" }, entries.Select(entry => ((DescriptorBindingList.Entry)entry).Item));

            states.RemoveAt(0);
            events.RemoveAt(1);
            Assert.Equal(new object[] { "Busy", "Leave" }, entries.Select(entry => ((DescriptorBindingList.Entry)entry).Item));
        }
    }
}
