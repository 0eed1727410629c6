using System.IO;
using System.Linq;
using XMLGridDataProvider;
using Xunit;

namespace Dorvetec.Tests.Libraries
{
    public class XmlTransformTests
    {
        const string Stylesheet = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:template match='/'>
    <Rows><xsl:for-each select='//order'><Row><Id><xsl:value-of select='@id'/></Id><Qty><xsl:value-of select='@qty'/></Qty></Row></xsl:for-each></Rows>
  </xsl:template>
</xsl:stylesheet>";

        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Transform_of_one_file_gives_its_rows_and_columns()
        {
            var file = Path.Combine(NewFolder(), "orders.xml");
            File.WriteAllText(file, "<orders><order id='A' qty='3'/><order id='B' qty='5'/></orders>");

            var ds = XMLTransformationUtils.GetDataSetFromTransform(Stylesheet, file);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("B", ds.Tables[0].Rows[1]["Id"]);
            Assert.Equal(new[] { "Id", "Qty" }, XMLTransformationUtils.GetColumnInfoForTable(Stylesheet, file).Select(c => c.Name));
        }

        [Fact]
        public void Transform_of_a_folder_merges_its_valid_xml_files()
        {
            var dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.xml"), "<orders><order id='A' qty='3'/></orders>");
            File.WriteAllText(Path.Combine(dir, "b.xml"), "<more><order id='B' qty='5'/><order id='C' qty='1'/></more>");
            File.WriteAllText(Path.Combine(dir, "c.xml"), "<broken>");

            var ds = XMLTransformationUtils.GetDataSetFromTransform(Stylesheet, dir);
            Assert.Equal(new[] { "A", "B", "C" }, ds.Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Id"]).OrderBy(x => x));
            Assert.Equal("No XML files found. Verify folder/file path.", XMLTransformationUtils.GetMergedXMLFromFolder(NewFolder()));
        }
    }
}
