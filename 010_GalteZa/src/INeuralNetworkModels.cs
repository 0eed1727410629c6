namespace GalteZa
{
    /// <summary>
    /// The neural network models of a model, found by name.
    /// </summary>
    public interface INeuralNetworkModels : INamedDorvetecCollection<INeuralNetworkModel>
    {
    }
}
