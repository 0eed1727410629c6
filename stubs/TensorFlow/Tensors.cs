// Stand-in for TensorFlow.NET's Tensorflow.Tensors: the tensors that flow between Keras layers.
using System.Collections.Generic;

using Tensorflow.Keras.Engine;

namespace Tensorflow
{
    public class Tensors
    {
        internal readonly List<KerasTensor> Items;

        public Tensors(params KerasTensor[] tensors)
        {
            Items = new List<KerasTensor>(tensors);
        }

        public static implicit operator Tensors(KerasTensor tensor)
        {
            return new Tensors(tensor);
        }
    }
}
