extern alias DorvetecApp;

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dorvetec.Tests.Run;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Diagnostics;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Expressions3;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Packaging2;
using DorvetecApp::Timeline;
using FenleVio;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Distributed
{
    /// <summary>
    /// Starts the replication runner beside the App on a net.tcp address of 127.0.0.1, with discovery kept on this
    /// machine (the DORVETEC_DISCOVERY_ADDRESS setting names the loopback network's broadcast address), and sends it
    /// replications through the App's ReplicationDispatcher with the external run type, as an experiment does.
    /// </summary>
    public class ReplicationRunnerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));
        readonly Process runner;

        public ReplicationRunnerTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("DORVETEC_DISCOVERY_ADDRESS", "127.255.255.255");
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" net.tcp://127.0.0.1:{1}/ReplicationRunner", RunnerPath(), FreePort()))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            runner = Process.Start(info);
            // The runner announces its address once its host is open.
            var announced = new ManualResetEventSlim();
            runner.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("Broadcasting")) announced.Set(); };
            runner.BeginOutputReadLine();
            Assert.True(announced.Wait(TimeSpan.FromSeconds(30)));
        }

        public void Dispose()
        {
            runner.StandardInput.WriteLine();
            if (!runner.WaitForExit(5000))
                runner.Kill();
            Environment.SetEnvironmentVariable("DORVETEC_DISCOVERY_ADDRESS", null);
            Directory.Delete(dir, true);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string RunnerPath() => BuiltOutput.App("DorvetecReplicationRunner.exe");

        /// <summary>Sends one replication of the model file, asking for the responses, and returns its final result.</summary>
        ReplicationResult Run(string modelFile, string modelName, params RunReplicationResponseRequest[] responses)
        {
            return Run(modelFile, modelName, null, responses);
        }

        /// <summary>As Run, with the source (if any) that cancels the replication once the runner says it runs.</summary>
        ReplicationResult Run(string modelFile, string modelName, CancellationTokenSource cancelWhenRunning, params RunReplicationResponseRequest[] responses)
        {
            var results = new BlockingCollection<ReplicationResult>();
            using (var dispatcher = ReplicationDispatcher.Create(new ModelContext(), Experiment2.ReplicationRunType.External, false, new StatisticsSummarizer.ArchiveFactory2(), 1))
            {
                dispatcher.SubmitReplication(new RunReplicationRequest
                {
                    ID = Guid.NewGuid().ToString(),
                    FileName = modelFile,
                    ModelName = modelName,
                    ExperimentName = "Experiment1",
                    ScenarioName = "Scenario1",
                    ReplicationNumber = 1,
                    ReplicationsRequired = 1,
                    Responses = responses,
                    StartingTime = new DateTime(2026, 1, 1),
                    EndingTimeHours = 8,
                }, cancelWhenRunning?.Token ?? CancellationToken.None, null, e =>
                {
                    var result = e as ReplicationResult;
                    if (result != null && result.GetStatus() == ExperimentationStatus.Running && cancelWhenRunning != null)
                        ThreadPool.QueueUserWorkItem(_ => cancelWhenRunning.Cancel());
                    if (result != null && result.GetStatus() != ExperimentationStatus.Running && result.GetStatus() != ExperimentationStatus.Warning)
                        results.Add(result);
                });
                Assert.True(results.TryTake(out var final, TimeSpan.FromSeconds(60)));
                return final;
            }
        }

        /// <summary>
        /// A new project with one model that runs 8 hours, or without end (the New and New Model commands behind the
        /// licence gate, which refuses here), written by the project's save below its gate; returns the model's name.
        /// </summary>
        static string WriteModel(string path, global::Dorvetec.RunEndType end = global::Dorvetec.RunEndType.RunLength)
        {
            var context = new ModelContext();
            LicenseStartup.TryStart(context, settings => { }, out _, out _);
            var controller = new ProjectController(null, context);
            controller.RunCommand(DorvetecCommand.NewProject);
            controller.RunCommand(DorvetecCommand.AddNewFixedModel);
            AddInDataSource project = controller.GetProjectContext().A();
            ExperimentRunner model = project.Models[project.Models.Count - 1];
            return WriteModel(path, model, end);
        }

        /// <summary>The model given set to run 8 hours, or without end, written by its project's save.</summary>
        static string WriteModel(string path, ExperimentRunner model, global::Dorvetec.RunEndType end = global::Dorvetec.RunEndType.RunLength)
        {
            model.GetSettings().RunEndType = end;
            model.GetSettings().EndTimeHours = 8;
            using (Stream stream = File.Create(path))
                ((AddInDataSource)model.Model).WriteProject(stream, PackageFormatProvider.GetDefault().GetFactoryForFileName(path), null, null, AddInDataSource.iea.None, null, false, null, DorvetecApp::Parsing.XmlWriteContext.XmlWriteModes.DQn);
            return model.Name;
        }

        [Fact]
        public void A_replication_of_a_small_model_runs_on_the_runner_and_its_result_comes_back()
        {
            string model = Path.Combine(dir, "Plain.spfx");
            string name = WriteModel(model);

            var result = Run(model, name, new RunReplicationResponseRequest { Name = "End", DisplayName = "End", Expression = "Run.TimeNow" },
                new RunReplicationResponseRequest { Name = "Unknown", DisplayName = "Unknown", Expression = "Run.NoSuchValue" });

            Assert.Equal(ExperimentationStatus.Completed, result.GetStatus());
            Assert.Equal(8.0, result.GetEndSimulationTime());
            Assert.Equal(new[] { "End", "Unknown" }, result.GetResponseResults().Select(r => r.Name));
            Assert.Null(result.GetResponseResults()[0].Error);
            Assert.Equal(8.0, result.GetResponseResults()[0].Value);
            // A response whose expression does not compile comes back with its error.
            Assert.False(string.IsNullOrEmpty(result.GetResponseResults()[1].Error));
        }

        [Fact]
        public void A_replication_of_the_standard_librarys_line_on_the_runner_brings_back_its_statistics()
        {
            ExperimentRunner line = SimulationRunTests.Line(SimulationRunTests.NewController());
            string model = Path.Combine(dir, "Line.spfx");
            string name = WriteModel(model, line);

            var result = Run(model, name);
            line.RunFast(null);

            // The Sink's input buffer took in, in the runner's replication, the entities a single run destroys.
            Assert.Equal(ExperimentationStatus.Completed, result.GetStatus());
            Assert.Equal(SimulationRunTests.Destroyed(line), ((ArchiveBase)result.GetStatistics()).GetResults()
                .Single(r => r.ObjectName == "Sink1" && r.DataSource == "InputBuffer" && r.DataItem == "NumberEntered").Value);
        }

        [Fact]
        public void A_replication_without_end_is_cancelled_on_the_runner()
        {
            string model = Path.Combine(dir, "Endless.spfx");
            string name = WriteModel(model, global::Dorvetec.RunEndType.Infinite);

            var result = Run(model, name, new CancellationTokenSource());

            Assert.Equal(ExperimentationStatus.Cancelled, result.GetStatus());
        }

        [Fact]
        public void A_model_the_runner_cannot_load_comes_back_as_a_failed_replication()
        {
            var result = Run(Path.Combine(dir, "missing.spfx"), "Model");

            Assert.Equal(ExperimentationStatus.Failed, result.GetStatus());
            Assert.False(string.IsNullOrEmpty(result.GetMessage()));
        }
    }
}
