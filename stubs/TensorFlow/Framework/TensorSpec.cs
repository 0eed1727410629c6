// Stand-in for TensorFlow.NET's Tensorflow.Framework.Models.TensorSpec: the shape of a symbolic tensor.
namespace Tensorflow.Framework.Models
{
    /// <summary>
    /// The shape of one sample of a symbolic tensor: its number of values.
    /// </summary>
    public class TensorSpec
    {
        public TensorSpec(int units)
        {
            Units = units;
        }

        public int Units { get; }
    }
}
