extern alias DorvetecApp;

using System;
using System.ComponentModel;
using DorvetecApp::App.Model;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RowCollectionTests
    {
        [Fact]
        public void A_removed_row_is_announced_while_still_listed_and_a_column_descriptor_is_replaced_by_name()
        {
            var rows = new RowCollection();
            var row = new TableRow(new PropertyDefinitionSet("Orders"), null, null, 0);
            rows.Add(row);
            TableRow announced = null;
            int countWhenAnnounced = -1;
            rows.AddRowRemovingHandler((sender, e) => { announced = e.GetRow(); countWhenAnnounced = rows.Count; });

            rows.RemoveAt(0);

            Assert.Same(row, announced);
            Assert.Equal(1, countWhenAnnounced);

            PropertyDescriptor first = TypeDescriptor.GetProperties(typeof(string))["Length"];
            PropertyDescriptor flagged = TypeDescriptor.GetProperties(typeof(Array))["Length"];
            rows.AddDescriptor(first);
            rows.ReplaceDescriptor(flagged);
            Assert.Same(flagged, rows.GetItemProperties(null)["Length"]);
            Assert.Equal(1, rows.GetItemProperties(null).Count);

            rows.RemoveDescriptor(first);
            Assert.Equal(0, rows.GetItemProperties(null).Count);
        }
    }
}
