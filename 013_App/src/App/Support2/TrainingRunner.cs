/*
 * Trains a neural network in an external trainer executable. Train validates its arguments, and
 * WriteTrainingInput serialises the settings and datasets to a temporary binary file. RunTrainer
 * runs the trainer on that file and turns its standard output into progress reports on a
 * background thread, then ReadTrainingResult rebuilds a FeedforwardModel and metrics from the
 * trainer's output file. Both binary layouts must match the trainer field by field. SplitDataset
 * separately shuffles one dataset and slices it into the three sets Train takes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using App.Collections;

namespace App.Support2
{
  internal static partial class TrainingRunner
  {
    /// <summary>
    /// Line written to the trainer's standard input to ask it to stop.
    /// </summary>
    private const string CancelCommand = "Cancel";

    /// <summary>
    /// Only the training set must be non-empty; WriteDataset writes an empty validation or test set
    /// as a false flag. The call blocks until the trainer exits and its output has been read.
    /// </summary>
    public static TrainingResult Train(SampleRecord[] trainingDataset, SampleRecord[] validationDataset, SampleRecord[] testDataset,
      int[] hiddenUnitsPerLayer, int maxEpochs, Dorvetec.Engine.NeuralNetworks.OptimizerType optimizerType, float learningRate,
      float optimizerSetting1, float optimizerSetting2, float optimizerSetting3,
      float earlyStoppingMinDelta, int earlyStoppingPatience, IProgress<TrainingProgressArgs> progress,
      CancellationToken cancellationToken, Action<string>? exeStdOutMessage = null,
      int? randomSeed = null)
    {
      if (trainingDataset.Length == 0)
      {
        throw new ArgumentOutOfRangeException(nameof(trainingDataset), "Training dataset is empty.");
      }

      if (maxEpochs <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(maxEpochs), "Max epochs limit is less than or equal to zero.");
      }
      if (earlyStoppingMinDelta < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(earlyStoppingMinDelta), "Early stopping min delta is less than zero.");
      }
      if (earlyStoppingPatience < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(earlyStoppingPatience), "Early stopping patience limit is less than zero.");
      }

      string input = WriteTrainingInput(maxEpochs, optimizerType, learningRate, optimizerSetting1, optimizerSetting2,
        optimizerSetting3, earlyStoppingMinDelta, earlyStoppingPatience, hiddenUnitsPerLayer, trainingDataset,
        validationDataset, testDataset, randomSeed);
      // A random name in the temp folder for the trainer to write its result to;
      // ReadTrainingResult deletes the file on close.
      string outputPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      RunTrainer(input, outputPath, progress, cancellationToken, exeStdOutMessage);
      return ReadTrainingResult(outputPath);
    }

    /// <summary>
    /// Shuffles dataset with random, then copies consecutive slices into the training, validation
    /// and test sets in that order. Counts are truncated, so leftovers go to training: 10 samples
    /// with fractions 0.15 and 0.2 give validation (int)1.5 = 1, test 2 and training 7.
    /// </summary>
    public static void SplitDataset(SampleRecord[] dataset, double validationFraction, double testFraction, Random random,
      out SampleRecord[] trainingSet, out SampleRecord[] validationSet, out SampleRecord[] testSet)
    {
      if (validationFraction < 0 || validationFraction > 1)
      {
        throw new ArgumentOutOfRangeException(nameof(validationFraction), "Validation fraction is not in range [0,1].");
      }
      if (testFraction < 0 || testFraction > 1)
      {
        throw new ArgumentOutOfRangeException(nameof(testFraction), "Test fraction is not in range [0,1].");
      }
      if (validationFraction + testFraction > 1)
      {
        throw new ArgumentOutOfRangeException(nameof(validationFraction), "Validation fraction plus test fraction is greater than 1.");
      }

      int validationsetCount = (int)(dataset.Length * validationFraction);
      int testsetCount = (int)(dataset.Length * testFraction);
      int trainingsetCount = dataset.Length - validationsetCount - testsetCount;

      trainingSet = new SampleRecord[trainingsetCount];
      validationSet = new SampleRecord[validationsetCount];
      testSet = new SampleRecord[testsetCount];

      Csv.ArrayHelpers.Shuffle(dataset, random);
      Array.Copy(dataset, 0, trainingSet, 0, trainingSet.Length);
      Array.Copy(dataset, trainingSet.Length, validationSet, 0, validationSet.Length);
      Array.Copy(dataset, trainingSet.Length + validationSet.Length, testSet, 0, testSet.Length);
    }

    /// <summary>
    /// inputPath receives the input file path from WriteTrainingInput. Looks for the trainer first
    /// in a NeuralNetworkTrainer subfolder of the entry assembly's directory, then in that
    /// directory itself, and throws FileNotFoundException if neither exists.
    /// </summary>
    private static void RunTrainer(string inputPath, string outputPath, IProgress<TrainingProgressArgs> progress,
      CancellationToken cancellationToken, Action<string>? exeStdOutMessage)
    {
      // Without an entry assembly the location is null, GetDirectoryName returns null and
      // DirectoryNotFoundException is thrown.
      string? directory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location)
        ?? throw new DirectoryNotFoundException(LocalizedStrings.DorvetecNeuralNetworkTrainerProcessDirectoryNotFound);
      string trainerPath = Path.Combine(directory, "NeuralNetworkTrainer", "DorvetecNeuralNetworkTrainer.exe");
      if (!File.Exists(trainerPath))
      {
        trainerPath = Path.Combine(directory, "DorvetecNeuralNetworkTrainer.exe");
        if (!File.Exists(trainerPath))
        {
          throw new FileNotFoundException(LocalizedStrings.DorvetecNeuralNetworkTrainerTrainerNotInstalled);
        }
      }

      using Process process = new();
      try
      {
        // Background thread, so it cannot keep the application alive; its start argument carries
        // the read loop and the progress reporter to ReportProgress.
        Thread outputThread = new(ReportProgress) { IsBackground = true,
          Name = "Neural Network Trainer Process StdOutput Thread" };
        // Standard input is redirected for the cancel line and standard output for progress; both
        // paths are quoted so spaces survive argument parsing.
        process.StartInfo = new ProcessStartInfo()
        {
          CreateNoWindow = true,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardInput = true,
          FileName = trainerPath,
          Arguments = $"\"{inputPath}\" \"{outputPath}\""
        };

        process.Start();
        // Registered once the process has started, since the callback writes to its standard
        // input; a token that is already cancelled runs the callback at once.
        CancellationTokenRegistration registration = cancellationToken.Register(() =>
          process.StandardInput.WriteLine(CancelCommand));
        StreamReader stdout = process.StandardOutput;
        // Reads lines until ReadLine returns null when the trainer's output closes; each non-blank
        // piece is forwarded to exeStdOutMessage and parsed for progress.
        outputThread.Start(Tuple.Create((Action<IProgress<TrainingProgressArgs>>)(progReporter =>
        {
          string message = stdout.ReadLine();
          while (message != null)
          {
            // A failure while handling one message is logged to Trace and to exeStdOutMessage, and
            // reading goes on with the next line.
            try
            {
              if (!string.IsNullOrWhiteSpace(message))
              {
                foreach (string line in message.Split('\r'))
                {
                  if (!string.IsNullOrWhiteSpace(line))
                  {
                    exeStdOutMessage?.Invoke(line);
                    MatchCollection matches = ProgressValueRegex().Matches(line);
                    // Progress is reported only for segments with exactly four numbers that each
                    // follow an '=', parsed as one int and three doubles in the current culture.
                    // With '.' as the decimal separator, "a=3 b=0.25 c=1e-3 d=2" gives 3, 0.25,
                    // 0.001 and 2, while a negative number after '=' does not match.
                    if (matches.Count == 4)
                    {
                      progReporter.Report(new TrainingProgressArgs(int.Parse(matches[0].Value),
                        double.Parse(matches[1].Value), double.Parse(matches[2].Value), double.Parse(matches[3].Value)));
                    }
                  }
                }
              }
            }
            catch (RegexMatchTimeoutException)
            {
              Trace.WriteLine(
                "Could not regex match '" + message + "' for neural network training status updates. Regex timed out.");
              exeStdOutMessage?.Invoke(
                "Could not regex match '" + message + "' for neural network training status updates. Regex timed out.");
            }
            catch (Exception e)
            {
              Trace.WriteLine(
                $"Exception with when handling '{message}'. Exception message: '{e.Message}'");
              exeStdOutMessage?.Invoke(
                $"Exception with when handling '{message}'. Exception message: '{e.Message}'");
            }

            message = stdout.ReadLine();
          }
        }), progress));
        if (cancellationToken.IsCancellationRequested)
        {
          process.StandardInput.WriteLine(CancelCommand);
        }

        // Waits for exit, then joins the reader so every output line is handled before the exit
        // code is checked; a nonzero code throws and the output file is never read.
        process.WaitForExit();
        outputThread.Join();
        registration.Dispose();
        if (process.ExitCode != 0)
        {
          throw new Exception(LocalizedStrings.DorvetecNeuralNetworkTrainerTrainingFailed);
        }
      }
      finally
      {
        process?.Dispose();
      }
    }
    
    /// <summary>
    /// Captures each number right after an '=': digits with an optional decimal point and exponent,
    /// or NaN. The 5-second match timeout raises the RegexMatchTimeoutException that the read loop
    /// handles.
    /// </summary>
    private static readonly Regex progressValueRegex =
      new(@"(?<=\=)(\d*\.?\d+([eE][-+]?[0-9]+)?|NaN)", RegexOptions.None, TimeSpan.FromMilliseconds(5000));
    private static Regex ProgressValueRegex() => progressValueRegex;

    /// <summary>
    /// Writes the trainer's binary input in a fixed order: current time as Int64, seed (0 when
    /// none), epoch limit, optimizer as Int32, learning rate and the three optimizer settings, min
    /// delta, patience, and the hidden-layer count with each size. The training, validation and
    /// test sets follow.
    /// </summary>
    private static string WriteTrainingInput(int maxEpochs, Dorvetec.Engine.NeuralNetworks.OptimizerType optimizerType,
      float learningRate, float optimizerSetting1, float optimizerSetting2, float optimizerSetting3,
      float earlyStoppingMinDelta, int earlyStoppingPatience, int[] hiddenUnitsPerLayer,
      SampleRecord[] trainingDataset, SampleRecord[] validationDataset, SampleRecord[] testDataset,
      int? randomSeed = null)
    {
      string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      using BinaryWriter writer = new(File.Open(path, FileMode.OpenOrCreate));
      writer.Write(DateTime.Now.ToBinary());
      writer.Write(randomSeed ?? 0);
      writer.Write(maxEpochs);
      writer.Write((int)optimizerType);
      writer.Write(learningRate);
      writer.Write(optimizerSetting1);
      writer.Write(optimizerSetting2);
      writer.Write(optimizerSetting3);
      writer.Write(earlyStoppingMinDelta);
      writer.Write(earlyStoppingPatience);
      writer.Write(hiddenUnitsPerLayer.Length);
      foreach (int units in hiddenUnitsPerLayer)
      {
        writer.Write(units);
      }
      WriteDataset(trainingDataset, writer);
      WriteDataset(validationDataset, writer);
      WriteDataset(testDataset, writer);
      return path;
    }

    /// <summary>
    /// A false flag marks an empty set; otherwise it writes the feature count of the first record,
    /// the sample count, each feature column across all samples, then each sample's Value. For 3
    /// samples of 2 features: 2, 3, s0f0 s1f0 s2f0, s0f1 s1f1 s2f1, then 3 Values.
    /// </summary>
    private static void WriteDataset(SampleRecord[] dataset, BinaryWriter writer)
    {
      if (dataset.Length == 0)
      {
        writer.Write(false);
      }
      else
      {
        writer.Write(true);
        writer.Write(dataset[0].Values.Length);
        writer.Write(dataset.Length);
        for (int feature = 0; feature < dataset[0].Values.Length; feature++)
        {
          for (int sample = 0; sample < dataset.Length; sample++)
          {
            writer.Write(dataset[sample].Values[feature]);
          }
        }
        for (int sample = 0; sample < dataset.Length; sample++)
        {
          writer.Write(dataset[sample].Value);
        }
      }
    }

    /// <summary>
    /// Reads the output in a fixed order: Int64 start time, Int32 stop reason, Int32 epochs, three
    /// doubles, Int32 best epoch, one double, layer count, each layer's row and column counts, the
    /// weight matrices row by row, then one bias vector per layer. DeleteOnClose removes the file
    /// when the reader is disposed.
    /// </summary>
    private static TrainingResult ReadTrainingResult(string path)
    {
      using BinaryReader reader = new(new FileStream(path, FileMode.Open, FileAccess.Read,
        FileShare.Read, 4096, FileOptions.DeleteOnClose));
      DateTime startTime = DateTime.FromBinary(reader.ReadInt64());
      TimeSpan elapsed = DateTime.Now - startTime;
      Dorvetec.Subdermal.NeuralNetworkTrainer.TrainingStopReason stopReason =
        (Dorvetec.Subdermal.NeuralNetworkTrainer.TrainingStopReason)reader.ReadInt32();
      int epochs = reader.ReadInt32();
      double bestLoss = reader.ReadDouble();
      double lastLoss = reader.ReadDouble();
      double testLoss = reader.ReadDouble();
      int bestEpoch = reader.ReadInt32();
      double learningRate = reader.ReadDouble();

      int layerCount = reader.ReadInt32();
      int[,] layerSizes = new int[layerCount, 2];
      for (int layer = 0; layer < layerCount; layer++)
      {
        layerSizes[layer,0] = reader.ReadInt32();
        layerSizes[layer,1] = reader.ReadInt32();
      }
      float[][,] weights = new float[layerCount][,];
      for (int layer = 0; layer < layerCount; layer++)
      {
        float[,] numArray = new float[layerSizes[layer,0], layerSizes[layer,1]];
        for (int row = 0; row < layerSizes[layer,0]; row++)
        {
          for (int column = 0; column < layerSizes[layer,1]; column++)
            numArray[row, column] = reader.ReadSingle();
        }
        weights[layer] = numArray;
      }
      float[][] biases = new float[layerCount][];
      for (int layer = 0; layer < layerCount; layer++)
      {
        float[] numArray = new float[layerSizes[layer,1]];
        for (int column = 0; column < layerSizes[layer,1]; column++)
          numArray[column] = reader.ReadSingle();
        biases[layer] = numArray;
      }

      // Each hidden size is the row count of the following layer: sizes (4,8), (8,3), (3,1) give
      // input 4 and hidden [8, 3]. A layer count of 0 makes this array size negative and throws.
      int[] hiddenUnitsPerLayer = new int[layerCount - 1];
      for (int i = 0; i < hiddenUnitsPerLayer.Length; i++)
      {
        hiddenUnitsPerLayer[i] = layerSizes[i + 1,0];
      }
      global::App.Experimentation.FeedforwardModel network = new(null!, layerSizes[0,0]);
      network.BuildLayers(hiddenUnitsPerLayer);
      network.SetWeights(weights);
      network.SetBiases(biases);

      return new TrainingResult(startTime, elapsed, stopReason, epochs, bestLoss, lastLoss, testLoss, bestEpoch,
        learningRate, network);
    }

    /// <summary>
    /// Thread entry point that unpacks the tuple passed to Start and runs its read loop with the
    /// reporter; any other argument does nothing.
    /// </summary>
    internal static void ReportProgress(object? input)
    {
      if (input is Tuple<Action<IProgress<TrainingProgressArgs>>, IProgress<TrainingProgressArgs>> tuple)
      {
        tuple.Item1.Invoke(tuple.Item2);
      }
    }
  }
}
