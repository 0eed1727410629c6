/*
 * Immutable record of a finished training run, exposed only through accessor methods.
 */
using System;
using NeuralNetworkTrainer = Dorvetec.Subdermal.NeuralNetworkTrainer;

namespace App.Support2;

internal readonly struct TrainingResult
{
  private readonly DateTime startTime;
  private readonly TimeSpan elapsed;
  private readonly NeuralNetworkTrainer.TrainingStopReason stopReason;
  private readonly int epochs;
  private readonly double bestLoss;
  private readonly double lastLoss;
  private readonly double testLoss;
  private readonly int bestEpoch;
  private readonly double learningRate;
  private readonly global::App.Experimentation.FeedforwardModel network;

  public TrainingResult(DateTime creationTime, TimeSpan scriptProcessingTime,
    NeuralNetworkTrainer.TrainingStopReason trainingStopReason, int epochs,
    double trainDataMse, double validationDataMse, double testDataMse,
    int bestValidationEpochIndex, double elapsedTrainingTime, global::App.Experimentation.FeedforwardModel bestModel)
  {
    // Parameter names differ from the fields they fill, which follow the order
    // TrainingRunner.ReadTrainingResult passes: trainDataMse becomes BestLoss, validationDataMse
    // becomes LastLoss, testDataMse becomes TestLoss and elapsedTrainingTime becomes LearningRate.
    startTime = creationTime;
    // The reader computes Elapsed as DateTime.Now minus the start time read from the output file.
    elapsed = scriptProcessingTime;
    stopReason = trainingStopReason;
    this.epochs = epochs;
    bestLoss = trainDataMse;
    lastLoss = validationDataMse;
    testLoss = testDataMse;
    bestEpoch = bestValidationEpochIndex;
    learningRate = elapsedTrainingTime;
    network = bestModel;
  }

  public DateTime StartTime() => startTime;
  public TimeSpan Elapsed() => elapsed;
  public NeuralNetworkTrainer.TrainingStopReason StopReason() => stopReason;
  public int Epochs() => epochs;
  public double BestLoss() => bestLoss;
  public double LastLoss() => lastLoss;
  public double TestLoss() => testLoss;
  public int BestEpoch() => bestEpoch;
  public double LearningRate() => learningRate;
  /// <summary>
  /// Network is the model rebuilt from the output file's weights and biases.
  /// </summary>
  public global::App.Experimentation.FeedforwardModel Network() => network;
}
