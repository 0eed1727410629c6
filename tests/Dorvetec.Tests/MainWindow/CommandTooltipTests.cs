extern alias DorvetecApp;

using System.Linq;
using DorvetecApp::Commands;
using Xunit;

namespace Dorvetec.Tests.MainWindow
{
    /// <summary>
    /// The text a command's tooltip or static caption shows (TextWrapper: tags dropped, lines of at most 80 characters).
    /// </summary>
    public class CommandTooltipTests
    {
        [Fact]
        public void A_tooltip_with_a_name_longer_than_a_line_keeps_every_character()
        {
            string name = string.Concat(Enumerable.Repeat("PlannedResourceUtilization", 4));
            string wrapped = TextWrapper.StripTagsAndWrap("<b>Shows</b> the table " + name + ", sorted.");
            Assert.Equal("Showsthetable" + name + ",sorted.", string.Concat(wrapped.Where(c => !char.IsWhiteSpace(c))));
        }
    }
}
