// Stand-in for TensorFlow.NET's Tensorflow.KerasApi (the static `keras`): layers, model, optimizers, losses, backend.
using Tensorflow.Keras.Engine;
using Tensorflow.Keras.Layers;
using Tensorflow.Keras.Losses;
using Tensorflow.Train;

using static Tensorflow.Binding;

namespace Tensorflow
{
    /// <summary>
    /// Holds `keras`, the entry point of the Keras functions the trainer uses.
    /// </summary>
    public static class KerasApi
    {
        public static readonly KerasInterface keras = new KerasInterface();
    }

    public class KerasInterface
    {
        public LayersApi layers { get; } = new LayersApi();

        public OptimizerApi optimizers { get; } = new OptimizerApi();

        public LossesApi losses { get; } = new LossesApi();

        public BackendImpl backend { get; } = new BackendImpl();

        /// <summary>
        /// Builds a model from the layers that lead from the input to the outputs.
        /// </summary>
        public IModel Model(KerasTensor inputs, Tensors outputs)
        {
            return new Functional(inputs, outputs);
        }
    }

    public class LayersApi
    {
        public KerasTensor Input(int shape)
        {
            return new InputLayer(shape).Output;
        }

        /// <summary>
        /// A fully connected layer; its kernel is drawn when the layer is applied to its input.
        /// </summary>
        public Dense Dense(int units, string activation)
        {
            return new Dense(units, Activations.Get(activation));
        }
    }

    public class OptimizerApi
    {
        /// <summary>
        /// Gradient descent with momentum.
        /// </summary>
        public IOptimizer SGD(float learning_rate, float momentum)
        {
            return new SGD(learning_rate, momentum);
        }

        public IOptimizer Adam(float learning_rate, float beta_1, float beta_2, float epsilon, bool amsgrad, string name)
        {
            return new Adam(learning_rate, beta_1, beta_2, epsilon, amsgrad, name);
        }
    }

    public class LossesApi
    {
        public ILossFunc MeanSquaredError()
        {
            return new MeanSquaredError();
        }
    }

    public class BackendImpl
    {
        /// <summary>
        /// Forgets the global state: the random seed goes back to none.
        /// </summary>
        public void clear_session()
        {
            tf.random_seed = null;
        }
    }
}
