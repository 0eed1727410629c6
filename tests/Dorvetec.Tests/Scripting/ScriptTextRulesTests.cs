extern alias DorvetecApp;

using System.Linq;
using System.Text.RegularExpressions;
using DorvetecApp::App.ModelHelper;
using DorvetecApp::ScriptHost;
using Xunit;

namespace Dorvetec.Tests.Scripting
{
    /// <summary>
    /// The script rules whose calls were written against newer .NET: the #package directive and the
    /// data file a table model names.
    /// </summary>
    public class ScriptTextRulesTests
    {
        [Fact]
        public void PackageDirectiveMatchesOnAnyLineWhateverTheCase()
        {
            var packages = PackageDirectiveRegex.Instance.Matches("import os\n#PACKAGE numpy==1.26\n# package not-a-directive\n#package\tpandas")
                .Cast<Match>().Select(match => match.Groups[1].Value).ToArray();

            Assert.Equal(new[] { "numpy==1.26", "pandas" }, packages);
        }

        [Fact]
        public void DataFileIsTheGuidFolderNameElseTheTableName()
        {
            Assert.Equal("6f9619ff-8b86-d011-b42d-00c04fc964ff.data",
                TableFileNaming.BuildDataFileName(@"C:\Models\6F9619FF-8B86-D011-B42D-00C04FC964FF\Table.xml", "Orders"));
            Assert.Equal("TableValues_Open_Orders.data",
                TableFileNaming.BuildDataFileName(@"C:\Models\Plant\Table.xml", "Open Orders"));
        }
    }
}
