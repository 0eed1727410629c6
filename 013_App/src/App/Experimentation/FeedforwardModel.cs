using System;
using System.Collections.Generic;
using System.IO;
using AddInContexts;
using App.Collections;
using App.Facility;
using App.FunctionBases;
using App.Model;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec.Engine.NeuralNetworks;

namespace App.Experimentation
{
    /// <summary>
    /// Represents a feed forward neural network model.
    /// </summary>
    internal class FeedforwardModel : NeuralNetworkModel
    {
		/// <summary>
		/// Feedforward Neural Network Model XML element name.
		/// </summary>
		internal const string FeedforwardXmlElement = "FeedforwardNeuralNetworkModel";

        /// <summary>
        /// Layers in forward order; the first takes InputSize inputs and each later one takes the
        /// previous layer's OutputCount, the last layer producing the single output.
        /// </summary>
        private readonly List<DenseLayer> layersList = [];
        /// <summary>
        /// Read-only view over layersList, created once in the constructor; it reflects later Clear
        /// and Add calls on the list.
        /// </summary>
        private readonly ReadOnlyList<DenseLayer> layers;
        /// <summary>
        /// These defaults must match the defaults passed to WriteXmlAttributes, so a value equal to
        /// its default is read back as the same value.
        /// </summary>
        private int trainerValidationHoldoutPercentage = 15;
        private int trainerTestHoldoutPercentage = 15;
        private int trainerMaxEpochs = 1000;
        private OptimizerType trainerOptimizerType;
        private double trainerLearningRate = 0.01;
        private double trainerMomentum = 0.9;
        private double trainerBeta1 = 0.9;
        private double trainerBeta2 = 0.999;
        private double trainerEarlyStoppingMinDelta = 0.0001;
        private int trainerEarlyStoppingPatience = 10;
        private int trainerSkipFirstEpochs;

		public FeedforwardModel(FacilityModel facility, int inputSize) : base(facility, inputSize)
        {

			this.layers = ItemSetFactory.Create<DenseLayer>(this.layersList);
        }

		/// <summary>
		/// Rebuilds the whole network from hidden-layer sizes. For input size 4 and {8, 3}, the
		/// layers are 4x8 Tanh, 8x3 Tanh and 3x1 Identity, as the trainer trains them. An empty
		/// array gives a single 4x1 Identity layer.
		/// </summary>
		public void BuildLayers(int[] numberHiddenNodes)
		{
			if (numberHiddenNodes == null)
			{
				throw new ArgumentNullException(nameof(numberHiddenNodes));
			}
			// The old layers are cleared before validation, so an invalid size throws with only
			// the earlier layers of the new network in the list.
			layersList.Clear();
			for (int i = 0, cnt = numberHiddenNodes.Length + 1; i < cnt; ++i)
			{
				// The previous layer's output count is read back from the list, so each layer must
				// be added before the next iteration.
				int inputSize = (i == 0 ? InputSize : layersList[i - 1].OutputCount);
				int outputSize = (i < cnt - 1 ? numberHiddenNodes[i] : /*output node*/ 1);
				if (outputSize <= 0)
				{
					throw new ArgumentException("Number hidden nodes is not greater than 0.", nameof(numberHiddenNodes));
				}
				ActivationFunctionType activationFunction = (i < cnt - 1 ?
					ActivationFunctionType.Tanh : ActivationFunctionType.Identity);
				layersList.Add(new DenseLayer(this, inputSize, outputSize, activationFunction));
			}
		}

		/// <summary>
		/// Removes all existing layers.
		/// </summary>
		public void ClearLayers()
		{
			layersList.Clear();
		}

        /// <summary>
        /// Gets the layers of this feed forward neural network model.
        /// </summary>
        public ReadOnlyList<DenseLayer> Layers { get { return layers; } }

		/// <summary>
		/// Returns copies, one [input, output] matrix per layer in forward order, so changing the
		/// result does not touch the model.
		/// </summary>
		public float[][,] GetWeights()
		{
			float[][,] weights = new float[layersList.Count][,];
			for (int i = 0; i < layersList.Count; ++i)
			{
				weights[i] = layersList[i].CloneWeights();
			}
			return weights;
		}

		/// <summary>
		/// The outer array must have one entry per layer; each matrix is then checked against its
		/// layer's shape, and a mismatch part way through leaves the earlier layers already
		/// updated.
		/// </summary>
		public void SetWeights(float[][,] weights)
		{
			if (weights.GetLength(0) != layersList.Count)
			{
				throw new ArgumentException("Array size mismatch.", nameof(weights));
			}
			for (int i = 0; i < layersList.Count; ++i)
			{
				layersList[i].SetWeights(weights[i]);
			}
		}

		public float[][] GetBiases()
		{
			float[][] biases = new float[layersList.Count][];
			for (int i = 0; i < layersList.Count; ++i)
			{
				biases[i] = layersList[i].CloneBiases();
			}
			return biases;
		}

		/// <summary>
		/// Same rule as SetWeights: one bias array per layer, and a length mismatch part way leaves
		/// earlier layers already updated.
		/// </summary>
		public void SetBiases(float[][] biases)
		{
			if (biases.GetLength(0) != layersList.Count)
			{
				throw new ArgumentException("Array size mismatch.", nameof(biases));
			}
			for (int i = 0; i < layersList.Count; ++i)
			{
				layersList[i].SetBiases(biases[i]);
			}
		}
		
		/// <summary>
		/// Returns null when there are no layers; otherwise it returns every layer's output count
		/// except the last, so a single-layer network gives an empty array.
		/// </summary>
		public int[] GetHiddenNodeCounts()
		{
			if (layersList.Count == 0)
			{
				return null;
			}
			int[] numberHiddenNodes = new int[layersList.Count - 1];
			for (int i = 0; i < layersList.Count - 1; ++i)
			{
				numberHiddenNodes[i] = layersList[i].OutputCount;
			}
			return numberHiddenNodes;
		}

		/// <summary>
		/// Computes the outputs of all layers, each layer taking the outputs of the previous one as inputs.
		/// </summary>
		/// <param name="inputs">The inputs of the first layer.</param>
		/// <param name="layerOutputs">The outputs of each layer.</param>
		public void ComputeLayerOutputs(float[] inputs, float[][] layerOutputs)
		{
			for (int i = 0; i < layersList.Count; ++i)
			{
				layersList[i].ComputeOutputs(inputs, layerOutputs[i]);
				inputs = layerOutputs[i];
			}
		}

        /// <summary>
        /// Creates an onnx model proto object that represents this model and fills it with the necessary information.
        /// </summary>
        public override Onnx.ModelProto ToModelProto()
        {
            var assemblyInfo = this.GetType().Assembly.GetName();
            var modelProto = new Onnx.ModelProto
            {
                IrVersion = 7,
                ProducerName = "Dorvetec", // The name of the tool used to generate the model.
                ProducerVersion = $"{assemblyInfo.Version.Major}.{assemblyInfo.Version.Minor}.{assemblyInfo.Version.Build}", // The version of the tool used to generate the model.
                Domain = string.Empty,
                ModelVersion = 0 // The version of the model itself, encoded as an integer. 
            };
            modelProto.DocString = this.Description ?? string.Empty;
            modelProto.Graph = GetOnnxGraph();
            
            var opsetImportComponent = new Onnx.OperatorSetIdProto { Version = 7, Domain = "ai.onnx" };
            modelProto.OpsetImport.Add(opsetImportComponent);

            return modelProto;
        }

        /// <summary>
        /// Returns null when there are no layers. Layers must be added in order, because each
        /// layer's first node reads the name of the last node already in the graph.
        /// </summary>
        private Onnx.GraphProto GetOnnxGraph()
		{
			if (layersList.Count > 0)
			{
                Onnx.GraphProto graphProto = new Onnx.GraphProto
                {
                    Name = "Network",
                };
                OnnxHelpers.CreateAndAddInput(graphProto, "input", 
                    Onnx.TensorProto.Types.DataType.Float, new long[] { InputSize });

                for (int i = 0; i < layersList.Count; ++i)
				{
                    layersList[i].AddToGraph(graphProto);
				}

                // The output is declared with shape {1}; the last layer names its activation node
                // "output" to match.
                OnnxHelpers.CreateAndAddOutput(graphProto, "output", 
                    Onnx.TensorProto.Types.DataType.Float, new long[] { 1 });
                return graphProto;
			}
			return null;
		}

        /// <summary>
        /// Updates the model using the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        protected override void UpdateFromModelProtoCore(Onnx.ModelProto element)
		{
			// A feedforward model cannot be rebuilt from an ONNX model.
			throw new InvalidOperationException("Operation not supported.");
		}

        /// <summary>
        /// Gets a value indicating whether this model has been trained.
        /// </summary>
        public override bool IsTrained
        {
            // Trained only means that layers exist; their weights are not checked.
            get { return layersList.Count > 0; }
        }

        /// <summary>
        /// Create an instance of the <see cref="InferenceSessionBase"/> class.
        /// </summary>
        /// <returns>A new instance of the <see cref="InferenceSessionBase"/> class.</returns>
        public override InferenceSessionBase CreateInferenceSession()
        {
            return new FeedforwardInferenceSession(this);
        }

		#region UI Functions

        /// <summary>
        /// Gets the trainer parameters.
        /// </summary>
        /// <returns>The trainer parameters.</returns>
        public TrainerParameters ToSettings()
        {
            TrainerParameters p = new TrainerParameters();
            p.SetInputs(Inputs);
            // When the network has no layers, the settings offer one hidden layer with InputSize
            // nodes.
            p.SetNumberHiddenNodes(GetHiddenNodeCounts()??[InputSize]);
            p.SetValidationHoldoutPercentage(trainerValidationHoldoutPercentage);
            p.SetTestHoldoutPercentage(trainerTestHoldoutPercentage);
            p.SetMaxEpochs(trainerMaxEpochs);
            p.SetOptimizerType(trainerOptimizerType);
            p.SetLearningRate(trainerLearningRate);
            p.SetMomentum(trainerMomentum);
            p.SetBeta1(trainerBeta1);
            p.SetBeta2(trainerBeta2);
            p.SetEarlyStoppingMinDelta(trainerEarlyStoppingMinDelta);
            p.SetEarlyStoppingPatience(trainerEarlyStoppingPatience);
            p.SetSkipFirstEpochs(trainerSkipFirstEpochs);
            return p;
        }

        /// <summary>
        /// Sets the trainer parameters.
        /// </summary>
        /// <param name="p">The trainer parameters.</param>
        public void ApplySettings(TrainerParameters p)
        {
            trainerValidationHoldoutPercentage = p.GetValidationHoldoutPercentage();
            trainerTestHoldoutPercentage = p.GetTestHoldoutPercentage();
            trainerMaxEpochs = p.GetMaxEpochs();
            trainerOptimizerType = p.GetOptimizerType();
            trainerLearningRate = p.GetLearningRate();
            trainerMomentum = p.GetMomentum();
            trainerBeta1 = p.GetBeta1();
            trainerBeta2 = p.GetBeta2();
            trainerEarlyStoppingMinDelta = p.GetEarlyStoppingMinDelta();
            trainerEarlyStoppingPatience = p.GetEarlyStoppingPatience();
            trainerSkipFirstEpochs = p.GetSkipFirstEpochs();
        }

		/// <summary>
		/// Gets the object type.
		/// </summary>
		public override string ObjectType
		{
			get { return "Feedforward Neural Network Model"; }
		}

        /// <summary>
        /// Gets an <see cref="IGridObject"/> name that represents this part of the model in the systems grid.
        /// </summary>
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.FeedforwardNeuralNetworkModelClassName;
        }

        /// <summary>
        /// Gets an <see cref="IGridObject"/> description that represents this part of the model in the systems grid.
        /// </summary>
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.FeedforwardNeuralNetworkModelDescription;
        }

        /// <summary>
        /// Gets the grid property item list.
        /// </summary>
        /// <param name="items">The item list.</param>
        /// <param name="context">The property grid context.</param>
        /// <returns>The grid property item list.</returns>
        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            return base.GetGridPropertyItemList(items, context);
        }

        /// <summary>
        /// Element name for neural network model XML.
        /// </summary>
        protected override string XmlElementName
        {
            get { return FeedforwardXmlElement; }
        }

        /// <summary>
        /// Read objects attributes from Xml.
        /// </summary>
        /// <param name="reader">The XmlReader.</param>
        /// <param name="loadContext">The load context.</param>
        protected override void ReadXmlAttributes(System.Xml.XmlReader reader, LoadContext loadContext)
		{
			base.ReadXmlAttributes(reader, loadContext);
			XmlHelper.ReadAttribute(reader, "TrainerValidationHoldoutPercentage", this.SetTrainerValidationHoldoutPercentage);
			XmlHelper.ReadAttribute(reader, "TrainerTestHoldoutPercentage", this.SetTrainerTestHoldoutPercentage);
			XmlHelper.ReadAttribute(reader, "TrainerMaxEpochs", this.SetTrainerMaxEpochs);
			XmlHelper.ReadEnumValueAttribute<OptimizerType>(reader, "TrainerOptimizerType", this.SetTrainerOptimizerType);
			XmlHelper.ReadAttribute(reader, "TrainerLearningRate", this.SetTrainerLearningRate);
			XmlHelper.ReadAttribute(reader, "TrainerMomentum", this.SetTrainerMomentum);
			XmlHelper.ReadAttribute(reader, "TrainerBeta1", this.SetTrainerBeta1);
			XmlHelper.ReadAttribute(reader, "TrainerBeta2", this.SetTrainerBeta2);
			XmlHelper.ReadAttribute(reader, "TrainerEarlyStoppingMinDelta", this.SetTrainerEarlyStoppingMinDelta);
			XmlHelper.ReadAttribute(reader, "TrainerEarlyStoppingPatience", this.SetTrainerEarlyStoppingPatience);
			XmlHelper.ReadAttribute(reader, "TrainerSkipFirstEpochs", this.SetTrainerSkipFirstEpochs);
		}

        /// <summary>
        /// Write objects attributes to Xml.
        /// </summary>
        /// <param name="writer">The XmlWriter.</param>
        protected override void WriteXmlAttributes(System.Xml.XmlWriter writer)
		{
			base.WriteXmlAttributes(writer);
			XmlHelper.WriteAttribute(writer, "TrainerValidationHoldoutPercentage", this.trainerValidationHoldoutPercentage, 15);
			XmlHelper.WriteAttribute(writer, "TrainerTestHoldoutPercentage", this.trainerTestHoldoutPercentage, 15);
			XmlHelper.WriteAttribute(writer, "TrainerMaxEpochs", this.trainerMaxEpochs, 1000);
			XmlHelper.WriteEnumValueAttribute(writer, "TrainerOptimizerType", this.trainerOptimizerType);
			XmlHelper.WriteAttribute(writer, "TrainerLearningRate", this.trainerLearningRate, 0.01);
			XmlHelper.WriteAttribute(writer, "TrainerMomentum", this.trainerMomentum, 0.9);
			XmlHelper.WriteAttribute(writer, "TrainerBeta1", this.trainerBeta1, 0.9);
			XmlHelper.WriteAttribute(writer, "TrainerBeta2", this.trainerBeta2, 0.999);
			XmlHelper.WriteAttribute(writer, "TrainerEarlyStoppingMinDelta", this.trainerEarlyStoppingMinDelta, 0.0001);
			XmlHelper.WriteAttribute(writer, "TrainerEarlyStoppingPatience", this.trainerEarlyStoppingPatience, 10);
			XmlHelper.WriteAttribute(writer, "TrainerSkipFirstEpochs", this.trainerSkipFirstEpochs, 0);
		}

        /// <summary>
        /// Reads the body of the element xml info.
        /// </summary>
        /// <param name="reader">The XmlReader.</param>
        /// <param name="loadContext">The load context.</param>
        /// <returns>True if something was handled. False otherwise.</returns>
        protected override bool ReadXmlBody(System.Xml.XmlReader reader, LoadContext loadContext)
		{
			if (base.ReadXmlBody(reader, loadContext))
			{
				return true;
			}

			// The layer data is kept in a separate archive entry, named by the FileRef element, in
			// the binary format written by WriteXmlBody.
			if (XmlHelper.ReadElement(reader, "FeedforwardData", (XmlHelper.ElementReadAction)null, delegate
            {
				return XmlHelper.ReadElement(reader, "FileRef", delegate
				{
					string name = reader.GetAttribute("Name");
					using (Stream source = loadContext.TheProjectReference.OpenReadStream(name))
					using (var stream = new MemoryStream())
					{
						source.CopyTo(stream);
						// The whole entry is copied into memory, so its length is known when the
						// layer count is checked below.
						stream.Position = 0;
						using (var rdr = new BinaryReader(stream))
						{
							this.layersList.Clear();
							int cnt = rdr.ReadInt32();
							// Each stored layer holds at least its six size and type fields.
							if (cnt < 0 || cnt > (stream.Length - stream.Position) / (6 * sizeof(int)))
							{
								throw new InvalidDataException("Invalid layer count in feedforward data.");
							}
							// The count has already been bounded by the bytes left, so this
							// capacity cannot be larger than the data can supply.
							this.layersList.Capacity = cnt;
							for (int i = 0; i < cnt; ++i)
							{
								DenseLayer l = DenseLayer.Load(this, rdr, loadContext);
								this.layersList.Add(l);
							}
						}
					}
				}, (XmlHelper.ElementHandler)null);
			}))
            {
				return true;
			}

			return false;
		}

        /// <summary>
        /// Writes the body of the element.
        /// </summary>
        /// <param name="writer">The XmlWriter.</param>
        /// <param name="context">The save context.</param>
        protected override void WriteXmlBody(System.Xml.XmlWriter writer, XmlWriteContext context)
		{
            // The entry name comes from the facility runtime name and the model name, so two
            // models with the same name in one facility map to the same entry.
            string dataFileName = $"Models\\{Facility.Runtime.Name}\\NeuralNetworkModels\\{Name}.FeedforwardData";
			IArchiveEntry dataRefFile = context.Archive.CreateEntry(dataFileName);

			using (Stream stream = dataRefFile.OpenWriteStream())
			using (var wtr = new BinaryWriter(stream))
			{
				// Format: a layer count, then each layer as written by DenseLayer.Save.
				// ReadXmlBody reads it back in the same order.
				wtr.Write(layersList.Count);
				foreach (var l in layersList)
				{
					l.Save(wtr);
				}
			}

			// The binary entry is written before the XML element that names it.
			writer.WriteStartElement("FeedforwardData");
			writer.WriteStartElement("FileRef");
			XmlHelper.WriteAttribute(writer, "Name", dataRefFile.Name);
			writer.WriteEndElement();
			writer.WriteEndElement();
			
			base.WriteXmlBody(writer, context);
		}

		private void SetTrainerValidationHoldoutPercentage(int value)
		{
			trainerValidationHoldoutPercentage = value;
		}

		private void SetTrainerTestHoldoutPercentage(int value)
		{
			trainerTestHoldoutPercentage = value;
		}

		private void SetTrainerMaxEpochs(int value)
		{
			trainerMaxEpochs = value;
		}

		private void SetTrainerOptimizerType(OptimizerType value)
		{
			trainerOptimizerType = value;
		}

		private void SetTrainerLearningRate(double value)
		{
			trainerLearningRate = value;
		}

		private void SetTrainerMomentum(double value)
		{
			trainerMomentum = value;
		}

		private void SetTrainerBeta1(double value)
		{
			trainerBeta1 = value;
		}

		private void SetTrainerBeta2(double value)
		{
			trainerBeta2 = value;
		}

		private void SetTrainerEarlyStoppingMinDelta(double value)
		{
			trainerEarlyStoppingMinDelta = value;
		}

		private void SetTrainerEarlyStoppingPatience(int value)
		{
			trainerEarlyStoppingPatience = value;
		}

		private void SetTrainerSkipFirstEpochs(int value)
		{
			trainerSkipFirstEpochs = value;
		}
		#endregion
	}
}
