namespace Dorvetec.Engine.NeuralNetworks
{
    //An enum to determine why training stopped
    internal enum TrainingStopReason
    {
        /// <summary>
        /// Being first, this is 0, so an unassigned reason reads as this.
        /// </summary>
        MaxEpochsLimitReached,
        EarlyStoppingPatienceLimitReached,
        Cancelled
    }
}
