// Stand-in for TensorFlow.NET's Tensorflow.Binding (the static `tf`): only the global random seed.
using System;

namespace Tensorflow
{
    /// <summary>
    /// Holds `tf`, the entry point of the TensorFlow functions the trainer uses.
    /// </summary>
    public static class Binding
    {
        public static readonly TensorflowApi tf = new TensorflowApi();
    }

    /// <summary>
    /// The global state of the stand-in: the random seed that weight initialisation and shuffling follow.
    /// </summary>
    public class TensorflowApi
    {
        int? _randomSeed;
        Random _random = new Random();

        /// <summary>
        /// Setting a seed restarts the global generator from it, so models built afterwards start
        /// from the same weights and shuffle in the same order; null gives a time-based generator.
        /// </summary>
        public int? random_seed
        {
            get { return _randomSeed; }
            set
            {
                _randomSeed = value;
                _random = value.HasValue ? new Random(value.Value) : new Random();
            }
        }

        internal Random Random => _random;
    }
}
