extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using DorvetecApp::AddInLoader;
using DorvetecApp::AgentStatistics;
using DorvetecApp::Engine;
using DorvetecApp::Resources;
using DorvetecApp::Timeline;
using GalteZa.Extensions;
using Xunit;

namespace Dorvetec.Tests.Licensing
{
    public class ExportSettingsTests
    {
        sealed class MessageLog : ILogSink
        {
            public readonly List<string> Messages = new List<string>();

            public void LogMessage(string message) => Messages.Add(message);

            public void LogMessage(string format, params object[] objs) => Messages.Add(string.Format(format, objs));

            public void LogErrorMessage(string message) => Messages.Add(message);
        }

        sealed class ExperimentAddInLoader : AddInLoaderBase<IExperimentationAddInDefinition>
        {
            public ExperimentAddInLoader(string[] directories, ILogSink log, ModelContext context) : base(directories, log, context)
            {
            }

            public int Count => loadedItems.Count;
        }

        static ModelContext RefusedStart()
        {
            var context = new ModelContext();
            Assert.False(LicenseStartup.TryStart(context, settings => { }, out _, out _));
            return context;
        }

        [Fact]
        public void Without_a_license_the_licensed_capabilities_are_off()
        {
            ExportSettings settings = ExportSettings.GetInstance(RefusedStart());

            Assert.False(settings.IsLicenseValid());
            Assert.False(settings.IsRpsLicensed());
            Assert.False(settings.IsExportAllowed());
            Assert.False(settings.Bt());
            Assert.False(settings.Bk());
            Assert.False(settings.AllowsNeuralNetworks());
            Assert.True(settings.IsRestricted());
            Assert.Equal(ProcessState.Ok, settings.f());
            Assert.False(string.IsNullOrWhiteSpace(settings.Hsb));
        }

        [Fact]
        public void Without_a_license_an_unsigned_add_in_is_refused()
        {
            string userExtensions = BuiltOutput.App("UserExtensions");
            var log = new MessageLog();

            var loader = new ExperimentAddInLoader(new[] { userExtensions }, log, RefusedStart());

            Assert.Equal(0, loader.Count);
            Assert.Contains(log.Messages, message => message.StartsWith("Did not have Dorvetec permission to load") && message.Contains("BiPass.dll"));
        }
    }
}
