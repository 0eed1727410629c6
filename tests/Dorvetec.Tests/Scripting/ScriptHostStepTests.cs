extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DorvetecApp::AddInContexts;
using GalteZa;
using WeltaNor;
using Xunit;

namespace Dorvetec.Tests.Scripting
{
    /// <summary>
    /// A user step script run out of process, as a model's run does it: the App's HostEnvironment starts the
    /// script host program (020) through ScriptHostProcess, unsandboxed, with Debian's libpython3.11, and the
    /// step runs against the property readers and step context the App hands it.
    /// </summary>
    public class ScriptHostStepTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ScriptHost-" + Guid.NewGuid().ToString("N"));

        public ScriptHostStepTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static string HostDirectory()
        {
            return Path.Combine(BuiltOutput.Root, "020_IxriZo", "bin", BuiltOutput.Configuration);
        }

        static string PythonLibrary => "/usr/lib/" + (RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "aarch64" : "x86_64") + "-linux-gnu/libpython3.11.so.1.0";

        class Readers : IPropertyReaders, IPropertyReader
        {
            public IPropertyReader GetProperty(string Name) => this;
            public string Name => "Rate";
            public string GetStringValue(IExecutionContext context) => "2.5";
            public double GetDoubleValue(IExecutionContext context) => 2.5;
            public void Dispose() { }
        }

        class StepContext : IStepExecutionContext
        {
            public double ReturnValue { get; set; }
            public IElementData AssociatedObject => throw new NotSupportedException();
            public void ProceedOut(ExitType exit) => throw new NotSupportedException();
            public IExecutionInformation ExecutionInformation => throw new NotSupportedException();
            public ICalendar Calendar => throw new NotSupportedException();
            public IRandom Random => throw new NotSupportedException();
            public IExecutionGlobalData ModelGlobalData => throw new NotSupportedException();
            public IExecutionContext WithCandidate(IIntelligentObjectRuntimeData objectRuntimeData) => throw new NotSupportedException();
        }

        [Fact]
        public void A_scripts_folder_in_use_is_kept_when_another_run_clears_stale_ones()
        {
            using (var first = DorvetecApp::App.EditHelpers.TempDirectory.Create("PythonScripts", folder))
            {
                string scripts = first.CreateTempFile(null);
                using (DorvetecApp::App.EditHelpers.TempDirectory.Create("PythonScripts", folder))
                {
                    Assert.True(Directory.Exists(scripts));
                }
            }
        }

        [Fact]
        public void A_step_script_runs_in_the_script_host_and_gives_back_its_value_and_exit()
        {
            string script = Path.Combine(folder, "Step.py");
            File.WriteAllText(script, "import GalteZa\n\ndef Execute(propertyReaders, context):\n    context.ReturnValue = propertyReaders.GetProperty(\"Rate\").GetDoubleValue(context) * 2\n    return GalteZa.ExitType.AlternateExit\n");
            var environment = new HostEnvironment(new HostOptions(-1, false, false, false), new HostPaths(HostDirectory(), PythonLibrary), null, folder, "");
            IScriptRunner runner = environment.CreateValidatingScriptRunner(false, out ScriptHostProcess host, false);
            using (host)
            {
                int id = runner.PrepareStepScript(script);
                var context = new StepContext();
                RunStepScriptResult result = runner.RunStepScript(id, new Readers(), context);
                runner.DoneWithScript(id);

                Assert.Equal(ExitType.AlternateExit, result.Result);
                Assert.Equal(5.0, context.ReturnValue);
            }
        }

        [Fact]
        public void A_step_script_that_raises_hands_its_error_back_and_the_host_keeps_serving()
        {
            string script = Path.Combine(folder, "Raising.py");
            File.WriteAllText(script, "def Execute(propertyReaders, context):\n    raise ValueError(\"the buffer has no room left\")\n");
            var environment = new HostEnvironment(new HostOptions(-1, false, false, false), new HostPaths(HostDirectory(), PythonLibrary), null, folder, "");
            IScriptRunner runner = environment.CreateValidatingScriptRunner(false, out ScriptHostProcess host, false);
            using (host)
            {
                int id = runner.PrepareStepScript(script);
                var error = Assert.ThrowsAny<Exception>(() => runner.RunStepScript(id, new Readers(), new StepContext()));

                Assert.Contains("the buffer has no room left", error.Message);
                Assert.Matches(@"^\d+\.\d+\.\d+$", runner.GetDotNetVersion());
            }
        }
    }
}
