extern alias DorvetecApp;

using DorvetecApp::App.ResourceLocations;
using DorvetecApp::Dorvetec.Subdermal;
using Xunit;
using Settings = DorvetecApp::Dorvetec.Settings;

namespace Dorvetec.Tests.Configuration
{
    public class SettingsAdapterTests
    {
        [Fact]
        public void Stored_graphics_names_read_back_as_the_two_graphics_types_and_only_those_two_are_written()
        {
            var adapter = new SettingsAdapter();
            string stored = Settings.Default.GraphicsType;
            try
            {
                Settings.Default.GraphicsType = "SoftwareDirectX11";
                Assert.Equal(GraphicsType.SoftwareDirectX, adapter.GraphicsType);
                Settings.Default.GraphicsType = "OpenGL";
                Assert.Equal(GraphicsType.DirectX, adapter.GraphicsType);
                Settings.Default.GraphicsType = null;
                Assert.Equal(GraphicsType.DirectX, adapter.GraphicsType);

                adapter.GraphicsType = GraphicsType.SoftwareDirectX;
                Assert.Equal("SoftwareDirectX", Settings.Default.GraphicsType);
                adapter.GraphicsType = (GraphicsType)7;
                Assert.Equal("SoftwareDirectX", Settings.Default.GraphicsType);
            }
            finally
            {
                Settings.Default.GraphicsType = stored;
            }
        }

        [Fact]
        public void Common_steps_come_back_as_a_copy_and_null_stays_null()
        {
            var adapter = new SettingsAdapter();
            var stored = Settings.Default.CommonSteps;
            try
            {
                adapter.CommonSteps = null;
                Assert.Null(adapter.CommonSteps);

                string[] steps = { "Delay", "Seize" };
                adapter.CommonSteps = steps;
                string[] read = adapter.CommonSteps;
                Assert.Equal(steps, read);
                read[0] = "Release";
                Assert.Equal("Delay", adapter.CommonSteps[0]);
            }
            finally
            {
                Settings.Default.CommonSteps = stored;
            }
        }
    }
}
