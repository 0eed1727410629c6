extern alias DorvetecApp;

using DorvetecApp::App.Model;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class LocalDescriptionTests
    {
        [Fact]
        public void A_description_given_among_one_set_is_shown_there_only_until_it_is_taken_back()
        {
            var vehicle = new PropertyDefinitionSet("Vehicle");
            var speed = new PropertyDefinition("Speed") { Description = "Top speed" };
            vehicle.Add(speed);
            var truck = new PropertyDefinitionSet("Truck");

            speed.SetLocalDescription("Top speed when loaded", truck);

            Assert.Equal("Top speed when loaded", speed.GetDescription(truck, false));
            Assert.Equal("Top speed", speed.GetDescription(vehicle, false));
            speed.SetLocalDescription(null, truck);
            Assert.Equal("Top speed", speed.GetDescription(truck, false));
        }
    }
}
