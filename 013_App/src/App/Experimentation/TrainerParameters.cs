using Dorvetec.Engine.NeuralNetworks;

namespace App.Experimentation
{
    /// <summary>
    /// The settings a neural network model is trained with: its inputs, the hidden layers' node
    /// counts, the holdout shares, the epochs, the optimizer and its rates, and early stopping.
    /// A model hands them out with ToSettings and takes them back with ApplySettings.
    /// </summary>
    internal class TrainerParameters
    {
        private int inputs;
        private int[] numberHiddenNodes;
        private int validationHoldoutPercentage;
        private int testHoldoutPercentage;
        private int maxEpochs;
        private OptimizerType optimizerType;
        private double learningRate;
        private double momentum;
        private double beta1;
        private double beta2;
        private double earlyStoppingMinDelta;
        private int earlyStoppingPatience;
        private int skipFirstEpochs;

        public int GetInputs() { return inputs; }
        public void SetInputs(int value) { inputs = value; }

        public int[] GetNumberHiddenNodes() { return numberHiddenNodes; }
        public void SetNumberHiddenNodes(int[] value) { numberHiddenNodes = value; }
        public int[] CalculateHiddenNeurons() { return numberHiddenNodes; }

        public int GetValidationHoldoutPercentage() { return validationHoldoutPercentage; }
        public void SetValidationHoldoutPercentage(int value) { validationHoldoutPercentage = value; }

        public int GetTestHoldoutPercentage() { return testHoldoutPercentage; }
        public void SetTestHoldoutPercentage(int value) { testHoldoutPercentage = value; }

        public int GetMaxEpochs() { return maxEpochs; }
        public void SetMaxEpochs(int value) { maxEpochs = value; }

        public OptimizerType GetOptimizerType() { return optimizerType; }
        public void SetOptimizerType(OptimizerType value) { optimizerType = value; }

        public double GetLearningRate() { return learningRate; }
        public void SetLearningRate(double value) { learningRate = value; }

        public double GetMomentum() { return momentum; }
        public void SetMomentum(double value) { momentum = value; }

        public double GetBeta1() { return beta1; }
        public void SetBeta1(double value) { beta1 = value; }

        public double GetBeta2() { return beta2; }
        public void SetBeta2(double value) { beta2 = value; }

        public double GetEarlyStoppingMinDelta() { return earlyStoppingMinDelta; }
        public void SetEarlyStoppingMinDelta(double value) { earlyStoppingMinDelta = value; }

        public int GetEarlyStoppingPatience() { return earlyStoppingPatience; }
        public void SetEarlyStoppingPatience(int value) { earlyStoppingPatience = value; }

        public int GetSkipFirstEpochs() { return skipFirstEpochs; }
        public void SetSkipFirstEpochs(int value) { skipFirstEpochs = value; }

        /// <summary>
        /// The training settings a new model starts with (the FeedforwardModel defaults, which its
        /// XML writer also takes as defaults); clearing a trained network puts them back. Inputs and
        /// hidden nodes are left unset: ApplySettings does not read them.
        /// </summary>
        public static TrainerParameters CreateDefault()
        {
            TrainerParameters p = new TrainerParameters();
            p.SetValidationHoldoutPercentage(15);
            p.SetTestHoldoutPercentage(15);
            p.SetMaxEpochs(1000);
            p.SetOptimizerType(default(OptimizerType));
            p.SetLearningRate(0.01);
            p.SetMomentum(0.9);
            p.SetBeta1(0.9);
            p.SetBeta2(0.999);
            p.SetEarlyStoppingMinDelta(0.0001);
            p.SetEarlyStoppingPatience(10);
            p.SetSkipFirstEpochs(0);
            return p;
        }
    }
}
