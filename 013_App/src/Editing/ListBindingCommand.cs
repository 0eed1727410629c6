/*
 * Connects the generic list-removal command to a model's neural network models by returning that
 * model's list as the binding list. The description names the removed model and its owner.
 */
using App.FunctionBases;
using App.Facility;
using App.Commands;
using System.ComponentModel;
using App.Support2;

namespace Editing;

/// <summary>Undo behavior for removing a neural network model from a model.</summary>
internal class ListBindingCommand : ListRemoveCommand<NeuralNetworkModel>
{
    public ListBindingCommand(FacilityModel instance, NeuralNetworkModel item)
        : base(instance, item) { }

    protected override BindingList<NeuralNetworkModel> GetBindingListUnder(FacilityModel instance)
    {
        return instance.GetNeuralNetworkModels();
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.RemoveNeuralNetworkModel(), GetItem().Name, GetOwner().Name);
    }
}
