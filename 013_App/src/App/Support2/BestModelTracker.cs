/*
 * Keeps the latest losses from a training run, plus the weights and biases from the update with
 * the lowest validateMse seen so far.
 */
using System;
using Dorvetec.Subdermal;
using NeuralNetworkTrainer = Dorvetec.Subdermal.NeuralNetworkTrainer;

namespace App.Support2;

internal class BestModelTracker
{
  /// <summary>
  /// Counts Update calls; bestUpdate stays 0 while the constructor's values remain the best.
  /// </summary>
  public int updateCount;
  public int bestUpdate;

  public double currentLoss;
  public double trackedBestLoss;

  public double previousLoss;
  public double validationLoss;

  public float[][,] bestWeights;
  public float[][] bestBiases;
  public DateTime savedAt;
  public NeuralNetworkTrainer.TrainingStopReason lastStopReason;

  public BestModelTracker(double trainMse, double validateMse, double testMse, float[][,] bestWeights,
    float[][] bestBiases)
  {
    currentLoss = validateMse;
    trackedBestLoss = validateMse;

    previousLoss = trainMse;
    validationLoss = testMse;

    this.bestWeights = bestWeights;
    this.bestBiases = bestBiases;
    savedAt = DateTime.Now;
  }

  public void Update(double trainMse, double validateMse, double testMse, float[][,] weights,
    float[][] biases)
  {
    updateCount++;

    previousLoss = trainMse;

    currentLoss = validateMse;
    validationLoss = testMse;

    // The comparison is strict, so an equal loss keeps the earlier best: starting at 0.5, updates
    // of 0.4, 0.4 and 0.3 set bestUpdate to 1 and then to 3.
    if (currentLoss < trackedBestLoss)
    {
      bestUpdate = updateCount;
      trackedBestLoss = currentLoss;
      bestWeights = weights;
      bestBiases = biases;
    }
  }
}
