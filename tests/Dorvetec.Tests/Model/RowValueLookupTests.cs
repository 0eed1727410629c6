extern alias DorvetecApp;

using System;
using DorvetecApp::App.Model;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RowValueLookupTests
    {
        [Fact]
        public void A_row_gives_the_text_of_a_named_value_and_refuses_a_name_it_lacks()
        {
            var row = new TableRow(PropertyValuesXmlTests.ServerProperties(), null, null, 0);
            row["InitialCapacity"].StringValue = "4";

            Assert.Equal("4", row.GetValue("InitialCapacity"));
            Assert.Throws<ArgumentException>(() => row.GetValue("BufferCapacity"));
        }
    }
}
