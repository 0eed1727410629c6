using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Xunit;

namespace Dorvetec.Tests.Libraries
{
    public class EnumScanTests
    {
        [Fact]
        public void AllEnumTypes_lists_the_enums_of_the_assembly_but_not_the_marked_ones()
        {
            var all = DorvetecDefaultEnums.AllEnumTypes;
            Assert.Contains(typeof(ElementScope), all);
            Assert.Contains(typeof(NumericDataType), all);
            Assert.DoesNotContain(typeof(RunEndType), all);
            Assert.All(all, t => Assert.True(t.IsEnum));
            Assert.DoesNotContain(all, t => t.GetCustomAttributes(typeof(DontListAsAvailableForPropertyAttribute), false).Length > 0);
            Assert.Same(all, DorvetecDefaultEnums.AllEnumTypes);
        }
    }
}
