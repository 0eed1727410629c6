// Stand-in for TensorFlow.NET's Tensorflow.Keras.Losses.ILossFunc and MeanSquaredError.
namespace Tensorflow.Keras.Losses
{
    public interface ILossFunc
    {
    }

    internal abstract class Loss : ILossFunc
    {
        /// <summary>
        /// The loss of a batch of predictions (one per row) and, in gradient, its derivative by each prediction.
        /// </summary>
        internal abstract float Compute(float[] predictions, float[] targets, float[] gradient);
    }

    internal class MeanSquaredError : Loss
    {
        /// <summary>
        /// mean((prediction - target)^2); its gradient is 2 (prediction - target) / rows.
        /// </summary>
        internal override float Compute(float[] predictions, float[] targets, float[] gradient)
        {
            double sum = 0;
            int rows = predictions.Length;
            for (int row = 0; row < rows; row++)
            {
                float error = predictions[row] - targets[row];
                sum += error * error;
                if (gradient != null)
                    gradient[row] = 2 * error / rows;
            }
            return (float)(sum / rows);
        }
    }
}
