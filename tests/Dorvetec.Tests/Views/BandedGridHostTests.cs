extern alias DorvetecApp;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DorvetecApp::Timeline;
using Xunit;
using static Dorvetec.Tests.Views.ViewFactoryTests;

namespace Dorvetec.Tests.Views
{
    public class BandedGridHostTests
    {
        public class Row
        {
            [DisplayFormat(DataFormatString = "{0:N2}")]
            public double Value { get; set; }
        }

        // A typed list, as the grid's own data sources are: the grid sets up its columns from its descriptors.
        public class Rows : BindingList<Row>, ITypedList
        {
            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) => TypeDescriptor.GetProperties(typeof(Row));
            public string GetListName(PropertyDescriptor[] listAccessors) => "Rows";
        }

        [Fact]
        public void A_column_whose_display_format_annotation_is_a_composite_format_shows_its_values_in_that_format()
        {
            using (var host = new BandedGridHost())
            {
                host.BoundDataSource = new Rows { new Row { Value = 1.5 } };
                var view = (ColumnView)Find<GridControl>(host).MainView;
                Assert.Equal(string.Format("{0:N2}", 1.5), view.GetRowCellDisplayText(0, "Value"));
            }
        }
    }
}
