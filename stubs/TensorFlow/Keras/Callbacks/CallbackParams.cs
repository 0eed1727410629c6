// Stand-in for TensorFlow.NET's Tensorflow.Keras.Callbacks.CallbackParams: the model a callback watches.
using Tensorflow.Keras.Engine;

namespace Tensorflow.Keras.Callbacks
{
    public class CallbackParams
    {
        public IModel Model { get; set; }
    }
}
