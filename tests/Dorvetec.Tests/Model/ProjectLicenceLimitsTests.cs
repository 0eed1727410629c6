extern alias DorvetecApp;

using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::Timeline;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class ProjectLicenceLimitsTests
    {
        [Fact]
        public void Without_a_license_the_project_refuses_runs_saves_and_records()
        {
            var context = new ModelContext();
            Assert.False(LicenseStartup.TryStart(context, settings => { }, out _, out _));
            var project = new AddInDataSource(context);

            Assert.False(project.IsRunAllowed());
            Assert.False(project.BU());
            Assert.False(project.Bp());
            Assert.True(project.BR());
            Assert.True(project.Bx());
            Assert.Equal(0, project.BX());
            Assert.True(project.By());
            Assert.Equal(0, project.BY());
        }
    }
}
