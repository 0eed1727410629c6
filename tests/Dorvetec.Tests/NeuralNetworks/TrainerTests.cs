using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Dorvetec.Tests.NeuralNetworks
{
    /// <summary>
    /// Runs the trainer program as the App does: an inputs file, progress lines on standard output,
    /// "Cancel" on standard input, a results file. The data are samples of y = 2x + 1 with noise.
    /// </summary>
    public class TrainerTests
    {
        const int Adam = 0, SGDM = 1;
        const int MaxEpochsLimitReached = 0, EarlyStoppingPatienceLimitReached = 1, Cancelled = 2;

        static readonly Regex ProgressLine = new Regex(@"^Epoch=(\d+), TrainingLoss=(\S+), ValidationLoss=(\S+), TestLoss=(\S+)$");

        static string TrainerPath()
        {
            // The build puts the trainer beside the App: 013_App/bin/<Configuration>/NeuralNetworkTrainer.
            return BuiltOutput.App("NeuralNetworkTrainer", "DorvetecNeuralNetworkTrainer.exe");
        }

        static (float[] x, float[] y) Samples(Random random, int count)
        {
            var x = new float[count];
            var y = new float[count];
            for (int i = 0; i < count; i++)
            {
                x[i] = (float)(random.NextDouble() * 2 - 1);
                y[i] = 2 * x[i] + 1 + (float)((random.NextDouble() - 0.5) * 0.1);
            }
            return (x, y);
        }

        static void WriteDataset(BinaryWriter writer, (float[] x, float[] y)? dataset)
        {
            writer.Write(dataset != null);
            if (dataset == null)
                return;
            writer.Write(1);
            writer.Write(dataset.Value.x.Length);
            foreach (float value in dataset.Value.x)
                writer.Write(value);
            foreach (float value in dataset.Value.y)
                writer.Write(value);
        }

        static string WriteInputs(int optimizer, int maxEpochs, float minDelta, int patience, bool withValidation)
        {
            var random = new Random(5);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(DateTime.Now.ToBinary());
                writer.Write(7);
                writer.Write(maxEpochs);
                writer.Write(optimizer);
                writer.Write(0.01f);
                writer.Write(0.9f);
                writer.Write(0.9f);
                writer.Write(0.999f);
                writer.Write(minDelta);
                writer.Write(patience);
                writer.Write(1);
                writer.Write(4);
                WriteDataset(writer, Samples(random, 200));
                WriteDataset(writer, withValidation ? Samples(random, 50) : ((float[], float[])?)null);
                WriteDataset(writer, Samples(random, 50));
            }
            return path;
        }

        class Run
        {
            public List<double> TrainingLosses = new List<double>();
            public int StopReason;
            public int EpochsCompleted;
            public float[][,] Weights;
            public float[][] Biases;

            /// <summary>
            /// Tanh hidden layers, linear output.
            /// </summary>
            public float Predict(float x)
            {
                float[] values = { x };
                for (int layer = 0; layer < Weights.Length; layer++)
                {
                    var outputs = new float[Biases[layer].Length];
                    for (int j = 0; j < outputs.Length; j++)
                    {
                        float sum = Biases[layer][j];
                        for (int i = 0; i < values.Length; i++)
                            sum += values[i] * Weights[layer][i, j];
                        outputs[j] = layer < Weights.Length - 1 ? (float)Math.Tanh(sum) : sum;
                    }
                    values = outputs;
                }
                return values[0];
            }
        }

        /// <summary>
        /// Starts the trainer; cancelAtEpoch sends "Cancel" once that epoch's progress line has come
        /// (-1: at once, before the model is built).
        /// </summary>
        static Run Train(string inputs, int? cancelAtEpoch = null)
        {
            string results = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var run = new Run();
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(TrainerPath(), $"\"{inputs}\" \"{results}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                process.Start();
                if (cancelAtEpoch == -1)
                    process.StandardInput.WriteLine("Cancel");
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    Match match = ProgressLine.Match(line);
                    if (!match.Success)
                        continue;
                    Assert.Equal(run.TrainingLosses.Count, int.Parse(match.Groups[1].Value));
                    run.TrainingLosses.Add(double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
                    if (run.TrainingLosses.Count - 1 == cancelAtEpoch)
                        process.StandardInput.WriteLine("Cancel");
                }
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }

            using (var reader = new BinaryReader(File.OpenRead(results)))
            {
                reader.ReadInt64();
                run.StopReason = reader.ReadInt32();
                run.EpochsCompleted = reader.ReadInt32();
                reader.ReadBytes(3 * sizeof(double) + sizeof(int) + sizeof(double));
                int layers = reader.ReadInt32();
                var shapes = Enumerable.Range(0, layers).Select(_ => (rows: reader.ReadInt32(), columns: reader.ReadInt32())).ToArray();
                run.Weights = shapes.Select(shape =>
                {
                    var weights = new float[shape.rows, shape.columns];
                    for (int i = 0; i < shape.rows; i++)
                        for (int j = 0; j < shape.columns; j++)
                            weights[i, j] = reader.ReadSingle();
                    return weights;
                }).ToArray();
                run.Biases = shapes.Select(shape => Enumerable.Range(0, shape.columns).Select(_ => reader.ReadSingle()).ToArray()).ToArray();
            }
            File.Delete(results);
            return run;
        }

        [Theory]
        [InlineData(Adam)]
        [InlineData(SGDM)]
        public void Training_lowers_the_loss_and_returns_weights_that_predict_the_function(int optimizer)
        {
            Run run = Train(WriteInputs(optimizer, 150, 0.0001f, 10, withValidation: false));

            Assert.Equal(MaxEpochsLimitReached, run.StopReason);
            Assert.Equal(150, run.EpochsCompleted);
            Assert.Equal(151, run.TrainingLosses.Count);
            Assert.True(run.TrainingLosses.Last() < run.TrainingLosses.First() / 20, string.Join(", ", run.TrainingLosses));
            foreach (float x in new[] { -0.8f, -0.3f, 0f, 0.4f, 0.8f })
                Assert.InRange(run.Predict(x), 2 * x + 1 - 0.2f, 2 * x + 1 + 0.2f);
        }

        [Fact]
        public void Training_stops_early_when_the_validation_loss_stops_improving_by_min_delta()
        {
            // The first epoch never counts as an improvement, and no later one gains 5 (every loss is below 5).
            Run run = Train(WriteInputs(Adam, 1000, 5f, 3, withValidation: true));

            Assert.Equal(EarlyStoppingPatienceLimitReached, run.StopReason);
            Assert.Equal(3, run.EpochsCompleted);
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(2)]
        public void Cancel_on_standard_input_ends_training_with_the_cancelled_stop_reason(int cancelAtEpoch)
        {
            Run run = Train(WriteInputs(Adam, 20000, 0.0001f, 0, withValidation: false), cancelAtEpoch);

            Assert.Equal(Cancelled, run.StopReason);
            Assert.InRange(run.EpochsCompleted, Math.Max(cancelAtEpoch, 1), 19999);
        }
    }
}
