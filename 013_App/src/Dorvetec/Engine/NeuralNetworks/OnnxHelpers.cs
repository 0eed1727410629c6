using System.Linq;
using Google.Protobuf;
using Onnx;

namespace Dorvetec.Engine.NeuralNetworks
{
    /// <summary>
    /// Adds the parts of an ONNX graph that a network is written as: the graph's inputs and
    /// outputs, constant tensors and operator nodes.
    /// </summary>
    internal static class OnnxHelpers
    {
        /// <summary>
        /// Declares a graph input: a tensor of the given element type and shape.
        /// </summary>
        public static ValueInfoProto CreateAndAddInput(GraphProto graph, string name,
            TensorProto.Types.DataType dataType, long[] shape)
        {
            ValueInfoProto input = CreateValueInfo(name, dataType, shape);
            graph.Input.Add(input);
            return input;
        }

        /// <summary>
        /// Declares a graph output: a tensor of the given element type and shape, named as the
        /// node that produces it names its output.
        /// </summary>
        public static ValueInfoProto CreateAndAddOutput(GraphProto graph, string name,
            TensorProto.Types.DataType dataType, long[] shape)
        {
            ValueInfoProto output = CreateValueInfo(name, dataType, shape);
            graph.Output.Add(output);
            return output;
        }

        /// <summary>
        /// Adds a constant tensor (an initializer) whose values are the given raw little-endian
        /// bytes, laid out row by row for the given dimensions.
        /// </summary>
        public static TensorProto CreateAndAddInitializationTensor(GraphProto graph, string name,
            TensorProto.Types.DataType dataType, long[] dims, ByteString rawData)
        {
            TensorProto tensor = new TensorProto
            {
                Name = name,
                DataType = (int)dataType,
                RawData = rawData
            };
            tensor.Dims.Add(dims);
            graph.Initializer.Add(tensor);
            return tensor;
        }

        /// <summary>
        /// Adds an operator node with one input.
        /// </summary>
        public static NodeProto CreateAndAddNode(GraphProto graph, string name, OnnxOpType opType,
            string input, string output)
        {
            return CreateAndAddNode(graph, name, opType, new[] { input }, output);
        }

        /// <summary>
        /// Adds an operator node that reads the named inputs, in order, and writes the named
        /// output. The operator is the ONNX operator of the same name as the op type.
        /// </summary>
        public static NodeProto CreateAndAddNode(GraphProto graph, string name, OnnxOpType opType,
            string[] inputs, string output)
        {
            NodeProto node = new NodeProto
            {
                Name = name,
                OpType = opType.ToString()
            };
            node.Input.Add(inputs);
            node.Output.Add(output);
            graph.Node.Add(node);
            return node;
        }

        private static ValueInfoProto CreateValueInfo(string name, TensorProto.Types.DataType dataType, long[] shape)
        {
            TensorShapeProto tensorShape = new TensorShapeProto();
            tensorShape.Dim.Add(shape.Select(size => new TensorShapeProto.Types.Dimension { DimValue = size }));
            return new ValueInfoProto
            {
                Name = name,
                Type = new TypeProto
                {
                    TensorType = new TypeProto.Types.Tensor
                    {
                        ElemType = (int)dataType,
                        Shape = tensorShape
                    }
                }
            };
        }
    }
}
