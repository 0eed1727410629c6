using System;
using AddInContexts;
using App.FunctionBases;

namespace App.Collections
{
    /// <summary>
    /// Provides the base class for all inference sessions.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal abstract class InferenceSessionBase : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InferenceSessionBase"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
		public InferenceSessionBase(NeuralNetworkModel model)
        {
            this.Model = model;
        }

        /// <summary>
        /// Gets the model associated with this instance.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public NeuralNetworkModel Model { get; }

		/// <summary>
		/// Invokes the activation calculation of the model using the specified inputs.
		/// </summary>
		/// <param name="inputs">The inputs.</param>
		/// <returns>The output value.</returns>
		/// <exception cref="ArgumentException"/>
		public float Run(float[] inputs)
        {
            // Input length is checked before the trained check, so a wrong length throws even on
            // an untrained model.
            if (inputs.Length != this.Model.InputSize)
            {
                throw new ArgumentException(
                    String.Format(ResourceStrings.InputCountMismatch, 
                        inputs.Length.ToString(), this.Model.InputSize.ToString()),
                    nameof(inputs));
            }
            if (!this.Model.IsTrained)
            {
                // An untrained model returns NaN instead of throwing.
                return float.NaN;
            }

            var ret = this.RunCore(inputs);
            // NaN is never less than 0, so a NaN result is passed through even when clamping is
            // on.
            if (ret < 0 && this.Model.ClampNegativeOutputValue)
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Invokes the activation calculation of the model using the specified inputs.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns>The output value.</returns>
        protected abstract float RunCore(float[] inputs);

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public abstract void Dispose();
    }
}
