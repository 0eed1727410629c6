// Stand-in for TensorFlow.NET's Tensorflow.Keras.Engine.IModel: compile, fit, evaluate and the weights of a Keras model.
using System.Collections.Generic;

using Tensorflow.Keras.Losses;
using Tensorflow.NumPy;

namespace Tensorflow.Keras.Engine
{
    public interface IModel
    {
        List<Layer> Layers { get; }

        /// <summary>
        /// Kernel and bias of each Dense layer in turn; setting copies the values into the layers.
        /// </summary>
        List<NDArray> weights { get; set; }

        /// <summary>
        /// Set to end fit after the epoch that is running; may be set from another thread.
        /// </summary>
        bool Stop_training { get; set; }

        void compile(IOptimizer optimizer, ILossFunc loss);

        Dictionary<string, float> evaluate(NDArray x, NDArray y);

        void fit(NDArray x, NDArray y,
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
            bool use_multiprocessing = false);
    }
}
