extern alias DorvetecApp;

using DorvetecApp::App.Diagnostics;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RunSetupTests
    {
        [Fact]
        public void The_update_interval_reaches_the_runner_in_hours_whatever_unit_it_is_set_in()
        {
            var setup = new DateParser();
            setup.SetUpdateInterval(90);
            setup.SetTimeUnitIndex((int)TimeUnit.Minutes);
            Assert.Equal(1.5, setup.GetUpdateIntervalHours(), 9);

            setup.SetUpdateInterval(2);
            setup.SetTimeUnitIndex((int)TimeUnit.Days);
            Assert.Equal(48.0, setup.GetUpdateIntervalHours(), 9);
        }
    }
}
