extern alias DorvetecApp;

using DorvetecApp::App.Model;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class PropertyDefinitionSetNameTests
    {
        [Fact]
        public void A_unique_name_is_numbered_on_past_the_names_the_set_already_holds()
        {
            var set = new PropertyDefinitionSet("Step");
            set.Add(new PropertyDefinition("Delay"));
            set.Add(new PropertyDefinition("Delay1"));

            Assert.Equal("Delay2", set.GetUniqueName("Delay"));
        }
    }
}
