extern alias DorvetecApp;

using DorvetecApp::PropertyGrid;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class GridItemListTests
    {
        [Fact]
        public void Arranged_grid_rows_put_each_parent_before_its_children_and_keep_the_rest_in_order()
        {
            var items = new GridItemList();
            PropertyGridItem general = PropertyGridItem.A("General");
            PropertyGridItem size = PropertyGridItem.A("Size", parent: general);
            var width = new PropertyGridItem("Width", size, 1.0, 0.0, default(DorvetecApp::Dorvetec.PropertyGridFeel), string.Empty, null);
            var name = new PropertyGridItem("Name", general, "Source1", string.Empty, default(DorvetecApp::Dorvetec.PropertyGridFeel), string.Empty, null);
            items.Add(width);
            items.Add(name);
            items.Add(size);
            items.Add(general);

            items.Arrange();

            Assert.Equal(new[] { general, size, width, name }, items);
        }
    }
}
