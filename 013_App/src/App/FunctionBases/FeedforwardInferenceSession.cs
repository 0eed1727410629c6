/*
 * Runs a feedforward model on one input vector by passing it through per-layer output buffers,
 * which are sized once here and reused on every run; it returns the first value of the last layer.
 */
using App.Collections;
using App.Experimentation;

namespace App.FunctionBases
{
	#region Inferences
	internal class FeedforwardInferenceSession : InferenceSessionBase
	{
		private readonly FeedforwardModel model;
		private readonly float[][] layerOutputs;

		public FeedforwardInferenceSession(FeedforwardModel model) : base(model)
		{
			layerOutputs = new float[model.Layers.Count][];
			for (int i = 0; i < model.Layers.Count; ++i)
			{
				// Model here is the hiding property that returns layerOutputs, so this allocates
				// each layer's buffer.
				this.Model[i] = new float[model.Layers[i].OutputCount];
			}
			this.model = model;
		}

		protected override float RunCore(float[] inputs)
		{
            model.ComputeLayerOutputs(inputs, this.Model);
			// BuildLayers gives the last layer one node, so index 0 is the model's output.
			return this.Model[this.model.Layers.Count - 1][0];
		}

		/// <summary>
		/// Gets the layer outputs associated with this inference session.
		/// </summary>
		public new float[][] Model
		{
			get { return this.layerOutputs; }
		}

		public override void Dispose()
		{
		}
    }
	#endregion
}
