/*
 * Adds a neural network model to a facility's neural network list through the base list-insert
 * command, then on each Do stamps the model with the current UTC time when it reports IsTrained,
 * or with null otherwise.
 */
using System;

namespace App.Support2
{
    internal class TrainedTimestampCommand : global::App.Commands.ListInsertCommand<global::App.FunctionBases.NeuralNetworkModel>
    {
        private readonly global::App.FunctionBases.NeuralNetworkModel model;

        public TrainedTimestampCommand(global::App.Facility.FacilityModel facility, global::App.FunctionBases.NeuralNetworkModel model)
            : base(facility, model)
        {
            this.model = model;
        }

        protected override System.ComponentModel.BindingList<global::App.FunctionBases.NeuralNetworkModel> GetBindingListUnder(global::App.Facility.FacilityModel facility)
        {
            return facility.GetNeuralNetworks();
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.AddNeuralNetworkModel(), GetItem().Name, GetOwner().Name);
        }

        public override void Do()
        {
            base.Do();
            // Runs after base.Do, so the stamp follows insertion, and a redo stamps the model
            // anew.
            DateTime? trainedAt = model.IsTrained ? DateTime.UtcNow : (DateTime?)null;
            model.A(trainedAt);
        }
    }
}
