using AddInContexts;
using App.Experimentation;
using Onnx;
using Dorvetec.Engine.NeuralNetworks;
using System;
using System.IO;
using System.Linq;

namespace App.Collections
{
    /// <summary>
    /// Represents a dense layer in a feed forward neural network model.
    /// </summary>
    internal class DenseLayer
    {
        private readonly FeedforwardModel model;
        private readonly int inputSize;
        private readonly int outputSize;
        private readonly ActivationFunctionType activationFunction;
        /// <summary>
        /// Indexed [input, output]; row i holds the weights going out of input node i.
        /// </summary>
        private readonly float[,] weights;
        private readonly float[] biases;

        /// <summary>
        /// Initializes a new instance of the <see cref="DenseLayer"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="layerSize">The input size of this layer.</param>
        /// <param name="outputSize">The output size of this layer.</param>
        /// <param name="f">The activation function.</param>
        public DenseLayer(FeedforwardModel model, int layerSize,
            int outputSize, ActivationFunctionType f)
        {
            this.model = model;
            this.inputSize = layerSize;
            this.outputSize = outputSize;
            this.weights = new float[layerSize, outputSize];
            this.biases = new float[outputSize];
            activationFunction = f;
        }

        /// <summary>
        /// Gets the model of this dense layer.
        /// </summary>
        public FeedforwardModel Model { get { return model; } }

        /// <summary>
        /// Gets the input size of this layer.
        /// </summary>
        public int InputCount { get { return inputSize; } }

        /// <summary>
        /// Gets the output size of this layer.
        /// </summary>
        public int OutputCount { get { return outputSize; } }

        /// <summary>
        /// Gets the activation function of this layer.
        /// </summary>
        public ActivationFunctionType ActivationType { get { return activationFunction; } }

        /// <summary>
        /// Gets the weight from input node i to node j of this layer.
        /// </summary>
        /// <param name="i">Index of input node.</param>
        /// <param name="j">Index of this layer node.</param>
        /// <returns>The weight from input node i to node j.</returns>
        public float GetWeight(int i, int j)
        {
            return weights[i, j];
        }

        /// <summary>
        /// Gets all weights.
        /// </summary>
        /// <returns>All weights.</returns>
        public float[,] CloneWeights()
        {
            return (float[,])weights.Clone();
        }

        /// <summary>
        /// Sets the weight from input node i to node j of this layer.
        /// </summary>
        /// <param name="i">Index of input node.</param>
        /// <param name="j">Index of this layer node.</param>
        /// <param name="weight">The weight from input node i to node j.</param>
        public void SetWeight(int i, int j, float weight)
        {
            weights[i, j] = weight;
        }

        /// <summary>
        /// Sets all weights.
        /// </summary>
        /// <param name="weights">All weights.</param>
        public void SetWeights(float[,] weights)
        {
            if (weights.GetLength(0) != this.weights.GetLength(0) ||
                weights.GetLength(1) != this.weights.GetLength(1))
            {
                throw new ArgumentException("Matrix size mismatch.", nameof(weights));
            }
            for (int i = 0; i < weights.GetLength(0); ++i)
            {
                // Array.Copy on a rectangular array uses row-major flat indexes, so row i starts
                // at i * columns. Both shapes are checked equal above.
                Array.Copy(weights, i * weights.GetLength(1), this.weights, i * weights.GetLength(1), weights.GetLength(1));
            }
        }

        /// <summary>
        /// Gets the bias of j-th node of this layer.
        /// </summary>
        /// <param name="j">Index of this layer node.</param>
        /// <returns>The bias of j-th node.</returns>
        public float GetBias(int j)
        {
            return biases[j];
        }

        /// <summary>
        /// Gets all biases.
        /// </summary>
        /// <returns>All biases.</returns>
        public float[] CloneBiases()
        {
            return (float[])biases.Clone();
        }

        /// <summary>
        /// Sets the bias of j-th node of this layer.
        /// </summary>
        /// <param name="j">Index of this layer node.</param>
        /// <param name="bias">The bias of j-th node.</param>
        public void SetBias(int j, float bias)
        {
            biases[j] = bias;
        }

        /// <summary>
        /// Sets all biases.
        /// </summary>
        /// <param name="biases">All biases.</param>
        public void SetBiases(float[] biases)
        {
            if (biases.Length != this.biases.Length)
            {
                throw new ArgumentException("Array size mismatch.", nameof(biases));
            }
            Array.Copy(biases, this.biases, biases.Length);
        }

        /// <summary>
        /// Invokes this layer activation calculation using the specified inputs, producing the
        /// outputs in the specified array.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="output">The outputs.</param>
        public void ComputeOutputs(float[] inputs, float[] output)
        {
            // Computes the weighted sum over every input plus the bias. inputs.Length must not
            // exceed InputCount, and output needs at least OutputCount entries.
            for (int j = 0; j < this.OutputCount; ++j)
			{
				output[j] = 0f;
                int i;
                for (i = 0; i < inputs.Length; ++i)
                {
					output[j] += inputs[i] * weights[i, j];
				}
				output[j] += biases[j];
				// Only Tanh is applied here; any other activation type leaves the sum unchanged.
				switch (this.ActivationType)
				{
					case ActivationFunctionType.Tanh:
						output[j] = MathHelper.Tanh(output[j]);
						break;
				}
			}
		}

        /// <summary>
        /// Adds this layer and a sum of its activation function to the specified
        /// <see cref="GraphProto"/>.
        /// </summary>
        /// <param name="graphProto">The <see cref="GraphProto"/>.</param>
        public void AddToGraph(Onnx.GraphProto graphProto)
        {
            // The position in the model's layer list sets both the layer name and whether this
            // layer reads "input" or writes "output".
            int layerIndex = Model.Layers.IndexOf(this);
            string layerName = "layer" + (layerIndex + 1).ToString();

            // add weights
            float[] serializedWeights = new float[weights.Length];
            long i = 0;
            for (int x = 0; x < weights.GetLength(0); ++x)
            {
                for (int y = 0; y < weights.GetLength(1); ++y)
                {
                    serializedWeights[i++] = weights[x, y];
                }
            }
            // BitConverter uses the machine's byte order, while ONNX raw tensor data is
            // little-endian; the two agree on little-endian hosts.
            var serializedWeightsBytes = serializedWeights.SelectMany(BitConverter.GetBytes).ToArray();
            string weightsName = layerName + "_Weights";
            OnnxHelpers.CreateAndAddInitializationTensor(graphProto, weightsName,
                Onnx.TensorProto.Types.DataType.Float, [weights.GetLength(0), weights.GetLength(1)],
                Google.Protobuf.ByteString.CopyFrom(serializedWeightsBytes));

            // add matmul operator
            OnnxOpType opType = OnnxOpType.MatMul;
            string opName = layerName + "_" + opType.ToString();
            OnnxHelpers.CreateAndAddNode(graphProto, opName, opType, 
                [layerIndex == 0 ? "input" : graphProto.Node[graphProto.Node.Count - 1].Name, weightsName],
                opName);

            // add biases
            string biasesName = layerName + "_Biases";
            var serializedBiasesBytes = biases.SelectMany(BitConverter.GetBytes).ToArray();
            OnnxHelpers.CreateAndAddInitializationTensor(graphProto, biasesName,
                Onnx.TensorProto.Types.DataType.Float, [biases.Length],
                Google.Protobuf.ByteString.CopyFrom(serializedBiasesBytes));

            opType = OnnxOpType.Add;
            opName = layerName + "_" + opType.ToString();
            OnnxHelpers.CreateAndAddNode(graphProto, opName, opType, 
                [graphProto.Node[graphProto.Node.Count - 1].Name, biasesName],
                opName);

            // add activation operator
            if (!Enum.TryParse<OnnxOpType>(Enum.GetName(typeof(ActivationFunctionType), 
                this.ActivationType), out opType))
            {
                throw new InvalidOperationException("Undefined ONNX operator type.");
            }
            opName = layerName + "_" + opType.ToString();

            OnnxHelpers.CreateAndAddNode(graphProto, opName, opType, 
                graphProto.Node[graphProto.Node.Count - 1].Name, 
                layerIndex == Model.Layers.Count - 1 ? "output" : opName);   // Output node name must same as model output name
        }

        /// <summary>
        /// Writes this layer using the specified <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Save(BinaryWriter writer)
        {
            // Field order must match Load: sizes, activation, weight shape and values, then bias
            // count and values. The first six ints make up the minimum size that ReadXmlBody
            // checks against.
            writer.Write(this.InputCount);
            writer.Write(this.OutputCount);
            writer.Write((int)this.ActivationType);

            writer.Write(weights.GetLength(0));
            writer.Write(weights.GetLength(1));
            for (int i = 0; i < weights.GetLength(0); ++i)
            {
                for (int j = 0; j < weights.GetLength(1); ++j)
                {
                    writer.Write(weights[i, j]);
                }
            }

            writer.Write(biases.Length);
            foreach (var b in biases)
            {
                writer.Write(b);
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DenseLayer"/> class using the specified
        /// <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="reader">The reader.</param>
        /// <param name="loadContext">The load context.</param>
        /// <returns>A new instance of the <see cref="DenseLayer"/> class.</returns>
        public static DenseLayer Load(FeedforwardModel model, 
            BinaryReader reader, LoadContext loadContext)
        {
            int inputSize = reader.ReadInt32();
            int outputSize = reader.ReadInt32();
            ActivationFunctionType f = (ActivationFunctionType)reader.ReadInt32();
            // Files older than format 253 store values as doubles, which are narrowed to float on
            // read.
            int elementSize = loadContext.FileFormatVersion < 253 ? sizeof(double) : sizeof(float);
            // Checks the declared shape fits in the remaining bytes before any array is allocated.
            // These early checks treat the unread header ints as data, so they are only
            // approximate.
            EnsureAvailable(reader, inputSize, outputSize, elementSize);
            EnsureAvailable(reader, outputSize, 1, elementSize);
            var layer = new DenseLayer(model, inputSize, outputSize, f);

            int wRows = reader.ReadInt32();
            int wCols = reader.ReadInt32();
            EnsureAvailable(reader, wRows, wCols, elementSize);
            var w = new float[wRows, wCols];
            for (int i = 0; i < wRows; ++i)
            {
                for (int j = 0; j < wCols; ++j)
                {
                    w[i, j] = loadContext.FileFormatVersion < 253 ? (float)reader.ReadDouble() : reader.ReadSingle();
                }
            }
            // The stored matrix shape must equal the declared sizes, otherwise SetWeights throws.
            layer.SetWeights(w);

            int bCnt = reader.ReadInt32();
            EnsureAvailable(reader, bCnt, 1, elementSize);
            var b = new float[bCnt];
            for (int i = 0; i < bCnt; ++i)
            {
                b[i] = loadContext.FileFormatVersion < 253 ? (float)reader.ReadDouble() : reader.ReadSingle();
            }
            layer.SetBiases(b);

            return layer;
        }

        /// <summary>
        /// Rows and cols are longs, so the product of two int sizes cannot overflow. Streams that
        /// cannot seek skip the length check.
        /// </summary>
        private static void EnsureAvailable(BinaryReader reader, long rows, long cols, int elementSize)
        {
            if (rows < 0 || cols < 0)
            {
                throw new InvalidDataException("Layer data contains a negative size.");
            }
            Stream stream = reader.BaseStream;
            if (stream.CanSeek && rows * cols > (stream.Length - stream.Position) / elementSize)
            {
                throw new EndOfStreamException("Layer data is shorter than its stated size.");
            }
        }
    }
}
