/*
 * Resolves a text property to a neural network model by comparing names, and keeps the match for
 * later reads. CompileValue clears that match, then returns null on success, or when the value is
 * empty and not required, and an error resource string otherwise. StringValue and GetObjectValue
 * read the match, so they reflect the last compile.
 */
using System;
using App.Facility;
using App.FunctionBases;
using App.Model;
using AddInContexts;
using AutoCompleteProviders;
using Csv;
using PropertyGrid;
using ValueProviders;
using Dorvetec;

namespace App.Experimentation {
	internal class StringPropertyBase : PropertyInstance {

		public StringPropertyBase(PropertyDefinition definition, TableRow row) : base(definition, row) {

		}

		private NeuralNetworkModel resolvedModel;

		public NeuralNetworkModel ResolveItem(IRunSpaceContext context, ObjectRunSpace runSpace) {
			return E(context, runSpace) as NeuralNetworkModel;
		}

		public override string CompileValue() {
			bc();

			// Cleared first so a failed or empty compile leaves GetObjectValue null and
			// StringValue falling back to HXJ.
			resolvedModel = null;

			string asObjectName = o(HXF);
			if (n(null)) {
				if (Bv().RequiredValue) {
					return ResourceStrings.MC();
				}
				return null;
			}

			if (A<StringProperty>(asObjectName, PropertyFlags.fbF)) {
				return null;
			}

			// The first model whose name matches wins; null here means no error.
			foreach (NeuralNetworkModel model in HXm.GetNeuralNetworks()) {
				if (NameComparer.a(o(model.Name), asObjectName)) {
					resolvedModel = model;
					return null;
				}
			}
			return ResourceStrings.nx();
		}

		public override String StringValue {
			get {
				// Once resolved, this shows the model's current name rather than the stored text.
				if (resolvedModel != null) {
					return resolvedModel.Name;
				}
				return HXJ;
			}
			set {
				HXJ = value;
			}
		}

		public override Object GetObjectValue { get { return resolvedModel; } }

		public override void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel parentObj, ChangeKind action) {
			// Only an update to the resolved model itself is handled here; other models or change
			// kinds go to the base.
			if (resolvedModel == parentObj && action == ChangeKind.updated) {
				I(null);
				return;
			}
			base.UpdateForParentObjectNeuralNetworkModelChange(parentObj, action);
		}

		public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitionSet) {
			// The grid editor reads and writes HXJ through the two accessors below, never through
			// the model.
			return new PropertyGridItem(Bv().Name, Bv().GetCategory(definitionSet), HXJ, b(definitionSet), PropertyGridFeel.editlist, Bv().GetDisplayName(definitionSet), Bv().GetDescription(definitionSet, false), new ReferencePropertyItem<string>(this, GetStringValue, SetStringValue, null, GetCandidatePropertyReferences));
		}

		private string GetStringValue() {
			return HXJ;
		}

		private void SetStringValue(string value) {
			HXJ = value;
		}
	}
}
