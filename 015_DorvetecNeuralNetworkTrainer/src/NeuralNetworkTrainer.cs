/*
 * Runs one training job inside a child process. It reads a binary inputs file, builds and compiles
 * a feed-forward Keras model, records the untrained losses, fits with a per-epoch callback, and
 * writes a binary results file. Train calls ReadFromBinaryFile, then TrainCore, then the results
 * writer, in that order. Cancel can arrive from another thread at any moment and shares _model and
 * _trainingRunStatus with TrainCore. A volatile flag keeps a request that comes before those
 * exist, and TrainCore replays it just before fitting.
 */
using Dorvetec.NeuralNetworkTrainer.Training;
using Dorvetec.NeuralNetworkTrainer.TensorFlow;

using System;
using System.IO;
using Tensorflow;
using Tensorflow.Keras.Callbacks;
using Tensorflow.Keras.Engine;

using static Tensorflow.Binding;
using static Tensorflow.KerasApi;

namespace Dorvetec.NeuralNetworkTrainer
{
    class NeuralNetworkTrainer
    {
        /// <summary>
        /// Created in TrainCore after the initial evaluation and handed to the callback, so Cancel,
        /// the callback and the final results all use this one object.
        /// </summary>
        TrainingRunStatus _trainingRunStatus = null;
        IModel _model = null;
        /// <summary>
        /// Marked volatile so the training thread sees a request set by the console-listening
        /// thread when TrainCore checks it.
        /// </summary>
        volatile bool _cancelRequested;

        /// <summary>
        /// The inputs file is opened with DeleteOnClose, so it is gone once it has been read.
        /// </summary>
        internal void Train(string inputsFilePath, string outputsFilePath)
        {
            // Deserialize the inputs file containing the TrainingRunInputs object from the parent process.
            TrainingRunInputs trainingInputs = ReadFromBinaryFile(inputsFilePath);

            // Call the core training algorithm.
            TrainingRunResults? trainingResults = TrainCore(trainingInputs);

            // Serialize the outputs file containing the TrainingRunResults object to be read the parent process.
            trainingResults.Value.WriteToBinary(outputsFilePath);
        }

        /// <summary>
        /// A cancel request that arrives before TrainCore has created the model and its status is
        /// remembered, and TrainCore applies it before fitting.
        /// </summary>
        internal void Cancel()
        {
            _cancelRequested = true;
            if (_model == null || _trainingRunStatus == null)
                return;

            // The stop reason is set before the model is told to stop, so the results report
            // Cancelled and not the default max-epochs reason.
            _trainingRunStatus.TrainingStopReason = TrainingStopReason.Cancelled;
            _model.Stop_training = true;
        }

        /// <summary>
        /// The order matters. The seed is set before the model is built so that the initial weights
        /// follow it, and compile comes before Evaluate. The status starts from the initial losses
        /// and weights, so those weights are returned as best if no epoch improves on them.
        /// </summary>
        TrainingRunResults TrainCore(TrainingRunInputs trainingInputs)
        {
            // If a random seed is provided, set the TensorFlow random seed.
            if (trainingInputs.RandomSeed != null)
                tf.random_seed = trainingInputs.RandomSeed.Value;

            // Create the model in TensorFlow.
            _model = KeraralleLixUtilities.CreateTensorFlowModel((int)trainingInputs.TrainX.dims[1], trainingInputs.NumberHiddenNodes);

            // Setup the optimizer.
            IOptimizer optimizer = trainingInputs.OptimizerType == OptimizerType.SGDM ? 
                    keras.optimizers.SGD(trainingInputs.LearningRate, trainingInputs.Momentum) :
                    keras.optimizers.Adam(trainingInputs.LearningRate, trainingInputs.Beta1, trainingInputs.Beta2, 1e-07f, false, "Adam");

            // Compile the TensorFlow model.
            _model.Compile(optimizer);

            // Get the initial training and validation losses.
            double initialTrainingLoss = _model.Evaluate(trainingInputs.TrainX, trainingInputs.TrainY);
            // A missing validation or test set yields NaN here and does not throw, because
            // Evaluate checks for a zero-dimension array.
            double initialValidationLoss = _model.Evaluate(trainingInputs.ValidationX, trainingInputs.ValidationY);
            double initialTestLoss = _model.Evaluate(trainingInputs.TestX, trainingInputs.TestY);

            // Initialize the training run status.
            _trainingRunStatus = new TrainingRunStatus(initialTrainingLoss, initialValidationLoss, initialTestLoss, _model.GetWeights(), _model.GetBiases());
            // Prints the untrained losses as epoch 0, and the callback numbers the trained epochs
            // from 1.
            DorvetecCallback.ReportTrainingProgress(0, (float)initialTrainingLoss, (float)initialValidationLoss, (float)initialTestLoss);

            // Create a callback object for tracking training progress.
            CallbackParams parameters = new() { Model = _model };
            DorvetecCallback dorvetecCallback = new(trainingInputs, parameters, _trainingRunStatus);
            // Checked only after _model and the status are assigned, so Cancel can mark both. A
            // request arriving after this point is handled by Cancel directly during Fit.
            if (_cancelRequested)
                Cancel();

            // Execute model training.
            _model.Fit(trainingInputs, [dorvetecCallback]);

            // Return results back to the parent process.
            return new TrainingRunResults(_trainingRunStatus);
        }

        /// <summary>
        /// Fields are read in this fixed order: start time, seed, max epochs, optimizer, five
        /// floats, patience, hidden-layer count and node counts, then the training, validation and
        /// test datasets.
        /// </summary>
        static TrainingRunInputs ReadFromBinaryFile(string filePath)
        {
            using BinaryReader br = new(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose));

            DateTime startTime = DateTime.FromBinary(br.ReadInt64());
            int? randomSeed = null;
            int randomSeedValue = br.ReadInt32();
            // A stored seed of 0 means no seed, so TrainCore leaves the TensorFlow seed unset.
            if (randomSeedValue != 0)
                randomSeed = randomSeedValue;
            int maxEpochs = br.ReadInt32();
            OptimizerType optimizerType = (OptimizerType)br.ReadInt32();
            float learningRate = br.ReadSingle();
            float momentum = br.ReadSingle();
            float beta1 = br.ReadSingle();
            float beta2 = br.ReadSingle();
            float earlyStoppingMinDelta = br.ReadSingle();
            int earlyStoppingPatience = br.ReadInt32();
            int numberOfHiddenLayers = br.ReadInt32();
            int[] numberHiddenNodes = new int[numberOfHiddenLayers];
            for (int hiddenLayerIndex = 0; hiddenLayerIndex < numberOfHiddenLayers; hiddenLayerIndex++)
                numberHiddenNodes[hiddenLayerIndex] = br.ReadInt32();

            ReadDataset(br, out float[,] trainX, out float[] trainY);
            ReadDataset(br, out float[,] validationX, out float[] validationY);
            ReadDataset(br, out float[,] testX, out float[] testY);

            return new TrainingRunInputs(startTime, maxEpochs, optimizerType, learningRate, momentum, beta1, beta2, earlyStoppingMinDelta, earlyStoppingPatience, numberHiddenNodes, trainX, trainY, validationX, validationY, testX, testY, randomSeed);
        }

        /// <summary>
        /// Each dataset is a presence flag, a column count, a row count, the inputs column by
        /// column, then one target per row. With 2 columns and 3 rows, the first three floats fill
        /// column 0, the next three fill column 1, and then three targets follow.
        /// </summary>
        static void ReadDataset(BinaryReader reader, out float[,] inputValues, out float[] actualValues)
        {
            // A false flag means the dataset is absent, and the nulls become zero-dimension arrays
            // in TrainingRunInputs.
            if (!reader.ReadBoolean())
            {
                inputValues = null;
                actualValues = null;
                return;
            }

            int numberOfInputColumns = reader.ReadInt32();
            int numberOfRows = reader.ReadInt32();

            inputValues = new float[numberOfRows, numberOfInputColumns];
            for (int inputIndex = 0; inputIndex < numberOfInputColumns; inputIndex++)
            {
                for (int rowIndex = 0; rowIndex < numberOfRows; rowIndex++)
                    inputValues[rowIndex, inputIndex] = reader.ReadSingle();
            }

            actualValues = new float[numberOfRows];
            for (int rowIndex = 0; rowIndex < numberOfRows; rowIndex++)
                actualValues[rowIndex] = reader.ReadSingle();
        }
    }
}
