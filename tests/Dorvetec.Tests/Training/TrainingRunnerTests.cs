extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using DorvetecApp::App.Collections;
using DorvetecApp::App.Support2;
using Xunit;
using OptimizerType = DorvetecApp::Dorvetec.Engine.NeuralNetworks.OptimizerType;
using TrainingStopReason = DorvetecApp::Dorvetec.Subdermal.NeuralNetworkTrainer.TrainingStopReason;

namespace Dorvetec.Tests.Training
{
    /// <summary>
    /// Trains through the App's TrainingRunner, which starts NeuralNetworkTrainer/DorvetecNeuralNetworkTrainer.exe
    /// from beside the running executable. The test host runs tests without one, so each run goes in an
    /// application domain whose executable is a host that does nothing, made in a fresh folder with the built
    /// trainer copied beside it as the build puts it beside the App. The data are samples of y = 2x + 1 with noise.
    /// </summary>
    public class TrainingRunnerTests
    {
        static SampleRecord[] Samples(Random random, int count)
        {
            return Enumerable.Range(0, count).Select(_ =>
            {
                float x = (float)(random.NextDouble() * 2 - 1);
                return new SampleRecord(new[] { x }, 2 * x + 1 + (float)((random.NextDouble() - 0.5) * 0.1));
            }).ToArray();
        }

        [Serializable]
        public class Outcome
        {
            public string StopReason;
            public int Epochs;
            public List<double> TrainingLosses = new List<double>();
            public Dictionary<float, float> Predictions = new Dictionary<float, float>();
        }

        /// <summary>
        /// Runs TrainingRunner.Train in the host's domain; cancelAtEpoch cancels the token once that epoch's
        /// progress has been reported.
        /// </summary>
        internal class HostedTraining : MarshalByRefObject, IProgress<TrainingProgressArgs>
        {
            readonly CancellationTokenSource cancellation = new CancellationTokenSource();
            readonly Outcome outcome = new Outcome();
            int? cancelAtEpoch;
            bool failFirstReport;

            public void Report(TrainingProgressArgs value)
            {
                outcome.TrainingLosses.Add(value.TrainLoss);
                if (value.Epochs == cancelAtEpoch)
                    cancellation.Cancel();
                if (failFirstReport && outcome.TrainingLosses.Count == 1)
                    throw new InvalidOperationException();
            }

            public Outcome Train(int maxEpochs, int? cancelAtEpoch, bool failFirstReport)
            {
                this.cancelAtEpoch = cancelAtEpoch;
                this.failFirstReport = failFirstReport;
                var random = new Random(5);
                // Early stopping's patience is the whole run, so a cancel that reaches a busy machine's trainer late still ends it.
                TrainingResult result = TrainingRunner.Train(Samples(random, 200), Samples(random, 50), Samples(random, 50),
                    new[] { 4 }, maxEpochs, OptimizerType.Adam, 0.01f, 0.9f, 0.9f, 0.999f, 0.0001f, maxEpochs,
                    this, cancellation.Token, randomSeed: 7);
                outcome.StopReason = result.StopReason().ToString();
                outcome.Epochs = result.Epochs();
                using (InferenceSessionBase session = result.Network().CreateInferenceSession())
                {
                    foreach (float x in new[] { -0.8f, -0.3f, 0f, 0.4f, 0.8f })
                        outcome.Predictions[x] = session.Run(new[] { x });
                }
                return outcome;
            }
        }

        static Outcome TrainInHost(int maxEpochs, int? cancelAtEpoch = null, bool failFirstReport = false)
        {
            string trainerDirectory = BuiltOutput.App("NeuralNetworkTrainer");

            string hostDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(hostDirectory, "NeuralNetworkTrainer"));
            foreach (string file in Directory.GetFiles(trainerDirectory))
                File.Copy(file, Path.Combine(hostDirectory, "NeuralNetworkTrainer", Path.GetFileName(file)));
            AssemblyBuilder host = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TrainingHost"), AssemblyBuilderAccess.Save, hostDirectory);
            TypeBuilder program = host.DefineDynamicModule("TrainingHost", "TrainingHost.exe").DefineType("Program", TypeAttributes.Public);
            MethodBuilder main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            program.CreateType();
            host.SetEntryPoint(main);
            host.Save("TrainingHost.exe");

            AppDomain domain = AppDomain.CreateDomain("TrainingHost", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(Path.Combine(hostDirectory, "TrainingHost.exe"));
                var training = (HostedTraining)domain.CreateInstanceAndUnwrap(typeof(HostedTraining).Assembly.FullName, typeof(HostedTraining).FullName);
                return training.Train(maxEpochs, cancelAtEpoch, failFirstReport);
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(hostDirectory, true);
            }
        }

        [Fact]
        public void Training_lowers_the_loss_and_returns_a_network_that_predicts_the_function()
        {
            Outcome outcome = TrainInHost(150);

            Assert.Equal(nameof(TrainingStopReason.MaxEpochsLimitReached), outcome.StopReason);
            Assert.Equal(150, outcome.Epochs);
            Assert.True(outcome.TrainingLosses.Last() < outcome.TrainingLosses.First() / 20, string.Join(", ", outcome.TrainingLosses));
            foreach (KeyValuePair<float, float> prediction in outcome.Predictions)
                Assert.InRange(prediction.Value, 2 * prediction.Key + 1 - 0.2f, 2 * prediction.Key + 1 + 0.2f);
        }

        [Fact]
        public void A_cancelled_token_ends_the_training_with_the_cancelled_stop_reason()
        {
            Outcome outcome = TrainInHost(20000, cancelAtEpoch: 2);

            Assert.Equal(nameof(TrainingStopReason.Cancelled), outcome.StopReason);
            Assert.InRange(outcome.Epochs, 2, 19999);
        }

        [Fact]
        public void A_progress_report_that_throws_leaves_the_later_epochs_still_reported()
        {
            Outcome outcome = TrainInHost(20, failFirstReport: true);

            // The losses before training, then those of each of the 20 epochs.
            Assert.Equal(21, outcome.TrainingLosses.Count);
        }

        [Fact]
        public void An_empty_training_set_is_refused()
        {
            var random = new Random(5);
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => TrainingRunner.Train(new SampleRecord[0], Samples(random, 10), Samples(random, 10),
                new[] { 4 }, 10, OptimizerType.Adam, 0.01f, 0.9f, 0.9f, 0.999f, 0.0001f, 10, new Progress<TrainingProgressArgs>(), CancellationToken.None));
            Assert.Equal("trainingDataset", error.ParamName);
        }
    }
}
