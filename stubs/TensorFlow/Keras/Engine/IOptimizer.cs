// Stand-in for TensorFlow.NET's Tensorflow.Keras.Engine.IOptimizer: an optimizer given to IModel.compile.
namespace Tensorflow.Keras.Engine
{
    public interface IOptimizer
    {
    }
}
