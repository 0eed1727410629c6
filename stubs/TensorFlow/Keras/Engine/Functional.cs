// Stand-in for TensorFlow.NET's Keras functional model: a stack of Dense layers trained by mini-batch gradient descent.
using System;
using System.Collections.Generic;
using System.Linq;

using Tensorflow.Keras.Layers;
using Tensorflow.Keras.Losses;
using Tensorflow.NumPy;
using Tensorflow.Train;
using Tensorflow.Util;

namespace Tensorflow.Keras.Engine
{
    internal class Functional : IModel
    {
        const int DefaultBatchSize = 32;

        readonly List<Layer> _layers = new List<Layer>();
        readonly List<Dense> _denseLayers = new List<Dense>();
        Optimizer _optimizer;
        Loss _loss;
        volatile bool _stopTraining;

        /// <summary>
        /// Follows the outputs back to the input and keeps the layers met, in forward order.
        /// </summary>
        internal Functional(KerasTensor inputs, Tensors outputs)
        {
            KerasTensor tensor = outputs.Items[0];
            while (tensor != inputs)
            {
                if (tensor == null)
                    throw new ArgumentException("The outputs do not come from the inputs.", nameof(outputs));
                _layers.Insert(0, tensor.Producer);
                tensor = tensor.Input;
            }
            _layers.Insert(0, inputs.Producer);
            foreach (Layer layer in _layers.Skip(1))
            {
                if (!(layer is Dense dense))
                    throw new NotSupportedException($"Layer {layer.GetType().Name} is not supported.");
                _denseLayers.Add(dense);
            }
        }

        public List<Layer> Layers => _layers;

        public bool Stop_training
        {
            get { return _stopTraining; }
            set { _stopTraining = value; }
        }

        public List<NDArray> weights
        {
            get
            {
                List<NDArray> list = new List<NDArray>();
                foreach (Dense dense in _denseLayers)
                {
                    list.Add(new NDArray((float[])dense.Kernel.Clone(), [dense.InputUnits, dense.Units]));
                    list.Add(new NDArray((float[])dense.Bias.Clone(), [dense.Units]));
                }
                return list;
            }
            set
            {
                if (value.Count != _denseLayers.Count * 2)
                    throw new ArgumentException($"Expected {_denseLayers.Count * 2} weight arrays, got {value.Count}.", nameof(value));
                for (int i = 0; i < _denseLayers.Count; i++)
                {
                    Dense dense = _denseLayers[i];
                    NDArray kernel = value[2 * i];
                    NDArray bias = value[2 * i + 1];
                    if (kernel.ndim != 2 || kernel.dims[0] != dense.InputUnits || kernel.dims[1] != dense.Units || bias.ndim != 1 || bias.dims[0] != dense.Units)
                        throw new ArgumentException($"The weights of layer {i} do not have the layer's shape.", nameof(value));
                }
                for (int i = 0; i < _denseLayers.Count; i++)
                {
                    Array.Copy(value[2 * i].Data, _denseLayers[i].Kernel, _denseLayers[i].Kernel.Length);
                    Array.Copy(value[2 * i + 1].Data, _denseLayers[i].Bias, _denseLayers[i].Bias.Length);
                }
            }
        }

        public void compile(IOptimizer optimizer, ILossFunc loss)
        {
            _optimizer = (Optimizer)optimizer;
            _loss = (Loss)loss;
        }

        public Dictionary<string, float> evaluate(NDArray x, NDArray y)
        {
            return Evaluate(x, y, DefaultBatchSize, int.MaxValue, null);
        }

        /// <summary>
        /// Trains for the epochs from initial_epoch up to epochs, or until Stop_training is set.
        /// The data are in memory, so max_queue_size, workers and use_multiprocessing change nothing.
        /// </summary>
        public void fit(NDArray x, NDArray y,
            int batch_size = -1,
            int epochs = 1,
            int verbose = 1,
            List<ICallback> callbacks = null,
            float validation_split = 0f,
            (NDArray val_x, NDArray val_y)? validation_data = null,
            int validation_step = 10,
            bool shuffle = true,
            int initial_epoch = 0,
            int max_queue_size = 10,
            int workers = 1,
            bool use_multiprocessing = false)
        {
            CheckCompiled();
            callbacks ??= new List<ICallback>();
            if (batch_size <= 0)
                batch_size = DefaultBatchSize;
            int inputUnits = _denseLayers[0].InputUnits;
            int rows = CheckData(x, y, inputUnits);

            // A split takes the last rows, before any shuffling, as validation data.
            if (validation_data == null && validation_split > 0)
            {
                int validationRows = (int)(rows * validation_split);
                rows -= validationRows;
                validation_data = (Slice(x, rows, validationRows, inputUnits), Slice(y, rows, validationRows, 1));
                x = Slice(x, 0, rows, inputUnits);
                y = Slice(y, 0, rows, 1);
            }

            int[] order = Enumerable.Range(0, rows).ToArray();
            foreach (ICallback callback in callbacks)
                callback.on_train_begin();
            for (int epoch = initial_epoch; epoch < epochs; epoch++)
            {
                foreach (ICallback callback in callbacks)
                    callback.on_epoch_begin(epoch);
                if (shuffle)
                    Shuffler.Shuffle(order);

                double lossSum = 0;
                int seen = 0;
                long step = 0;
                for (int start = 0; start < rows; start += batch_size, step++)
                {
                    foreach (ICallback callback in callbacks)
                        callback.on_train_batch_begin(step);
                    int count = Math.Min(batch_size, rows - start);
                    float batchLoss = TrainBatch(x, y, order, start, count, inputUnits);
                    lossSum += (double)batchLoss * count;
                    seen += count;
                    Dictionary<string, float> batchLogs = new Dictionary<string, float> { ["loss"] = (float)(lossSum / seen) };
                    foreach (ICallback callback in callbacks)
                        callback.on_train_batch_end(step, batchLogs);
                }

                Dictionary<string, float> logs = new Dictionary<string, float> { ["loss"] = (float)(lossSum / seen) };
                if (validation_data != null)
                {
                    Dictionary<string, float> validationLogs = Evaluate(validation_data.Value.val_x, validation_data.Value.val_y, batch_size, validation_step, callbacks);
                    logs["val_loss"] = validationLogs["loss"];
                }
                if (verbose != 0)
                    Console.WriteLine($"Epoch {epoch + 1}/{epochs} - " + string.Join(" - ", logs.Select(log => $"{log.Key}: {log.Value:0.0000}")));
                foreach (ICallback callback in callbacks)
                    callback.on_epoch_end(epoch, logs);
                if (_stopTraining)
                    break;
            }
            foreach (ICallback callback in callbacks)
                callback.on_train_end();
        }

        void CheckCompiled()
        {
            if (_optimizer == null || _loss == null)
                throw new InvalidOperationException("The model must be compiled before it is trained or evaluated.");
        }

        /// <summary>
        /// x must be rows by the model's inputs, y one value per row; gives the number of rows.
        /// </summary>
        static int CheckData(NDArray x, NDArray y, int inputUnits)
        {
            if (x.ndim != 2 || x.dims[1] != inputUnits)
                throw new ArgumentException($"x must have {inputUnits} columns.", nameof(x));
            int rows = (int)x.dims[0];
            if (y.ndim == 0 || y.Data.Length != rows)
                throw new ArgumentException("y must have one value per row of x.", nameof(y));
            return rows;
        }

        static NDArray Slice(NDArray array, int startRow, int rowCount, int columns)
        {
            float[] data = new float[rowCount * columns];
            Array.Copy(array.Data, startRow * columns, data, 0, data.Length);
            return new NDArray(data, columns == 1 && array.ndim == 1 ? [rowCount] : [rowCount, columns]);
        }

        /// <summary>
        /// One gradient step on the rows order[start .. start + count); gives the batch's loss before the step.
        /// </summary>
        float TrainBatch(NDArray x, NDArray y, int[] order, int start, int count, int inputUnits)
        {
            float[] input = new float[count * inputUnits];
            float[] targets = new float[count];
            for (int i = 0; i < count; i++)
            {
                int row = order[start + i];
                Array.Copy(x.Data, row * inputUnits, input, i * inputUnits, inputUnits);
                targets[i] = y.Data[row];
            }

            float[] predictions = Forward(input, count);
            float[] gradient = new float[count];
            float loss = _loss.Compute(predictions, targets, gradient);
            for (int i = _denseLayers.Count - 1; i >= 0; i--)
                gradient = _denseLayers[i].Backward(gradient, count);

            List<(float[], float[])> gradientsAndVariables = new List<(float[], float[])>();
            foreach (Dense dense in _denseLayers)
            {
                gradientsAndVariables.Add((dense.Kernel, dense.KernelGradient));
                gradientsAndVariables.Add((dense.Bias, dense.BiasGradient));
            }
            _optimizer.ApplyGradients(gradientsAndVariables);
            return loss;
        }

        float[] Forward(float[] input, int rows)
        {
            foreach (Dense dense in _denseLayers)
                input = dense.Forward(input, rows);
            return input;
        }

        /// <summary>
        /// The mean loss over at most maxSteps batches, weighted by their rows.
        /// </summary>
        Dictionary<string, float> Evaluate(NDArray x, NDArray y, int batchSize, int maxSteps, List<ICallback> callbacks)
        {
            CheckCompiled();
            int inputUnits = _denseLayers[0].InputUnits;
            int rows = CheckData(x, y, inputUnits);
            callbacks ??= new List<ICallback>();
            foreach (ICallback callback in callbacks)
                callback.on_test_begin();

            double lossSum = 0;
            int seen = 0;
            long step = 0;
            for (int start = 0; start < rows && step < maxSteps; start += batchSize, step++)
            {
                foreach (ICallback callback in callbacks)
                    callback.on_test_batch_begin(step);
                int count = Math.Min(batchSize, rows - start);
                float[] input = new float[count * inputUnits];
                float[] targets = new float[count];
                Array.Copy(x.Data, start * inputUnits, input, 0, input.Length);
                Array.Copy(y.Data, start, targets, 0, count);
                lossSum += (double)_loss.Compute(Forward(input, count), targets, null) * count;
                seen += count;
                Dictionary<string, float> batchLogs = new Dictionary<string, float> { ["loss"] = (float)(lossSum / seen) };
                foreach (ICallback callback in callbacks)
                    callback.on_test_batch_end(step, batchLogs);
            }

            Dictionary<string, float> logs = new Dictionary<string, float> { ["loss"] = seen == 0 ? float.NaN : (float)(lossSum / seen) };
            foreach (ICallback callback in callbacks)
                callback.on_test_end(logs);
            return logs;
        }
    }
}
