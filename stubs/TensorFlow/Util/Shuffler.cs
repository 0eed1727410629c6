// Stand-in for a helper of TensorFlow.NET's Tensorflow.Util: the seeded shuffle of the rows that fit trains on.
using System;

using static Tensorflow.Binding;

namespace Tensorflow.Util
{
    internal static class Shuffler
    {
        /// <summary>
        /// Fisher-Yates, drawing from the global generator, so a set seed repeats the order.
        /// </summary>
        internal static void Shuffle(int[] order)
        {
            Random random = tf.Random;
            for (int i = order.Length - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (order[i], order[j]) = (order[j], order[i]);
            }
        }
    }
}
