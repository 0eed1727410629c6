extern alias DorvetecApp;

using DorvetecApp::AgentStatistics;
using DorvetecApp::Engine;
using DorvetecApp::Timeline;
using Xunit;

namespace Dorvetec.Tests.Licensing
{
    public class LicenseGateTests
    {
        [Fact]
        public void Start_is_refused_when_no_license_is_granted()
        {
            bool configured = false;

            bool started = LicenseStartup.TryStart(new ModelContext(), (ExportSettings settings) => configured = true, out int exitCode, out string message);

            Assert.False(started);
            Assert.NotEqual(0, exitCode);
            Assert.False(string.IsNullOrWhiteSpace(message));
            Assert.False(configured);
        }

        [Fact]
        public void An_activation_key_is_refused_and_grants_no_license()
        {
            var manager = new LicenseManager("dorvetec", null, null, new ActivationResults(), "1.0");

            bool activated = manager.Authenticate("1234-5678-9012-3456", out int status, out string message);

            Assert.False(activated);
            Assert.NotEqual(0, status);
            Assert.StartsWith("Error requesting activation.", message);
            Assert.False(manager.HasLicense);
        }

        [Fact]
        public void A_key_of_no_known_form_is_not_recognised()
        {
            var manager = new LicenseManager("dorvetec", null, null, new ActivationResults(), "1.0");

            bool activated = manager.Authenticate("not-a-key", out int status, out string message);

            Assert.False(activated);
            Assert.NotEqual(0, status);
            Assert.Equal("This key, 'not-a-key', was not recognized", message);
        }
    }
}
