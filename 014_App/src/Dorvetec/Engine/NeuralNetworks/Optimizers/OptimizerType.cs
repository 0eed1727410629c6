/*
 * Declares an internal enum with two optimizer choices, Adam and SGDM.
 */
namespace Dorvetec.Engine.NeuralNetworks
{
    internal enum OptimizerType
    {
        Adam,
        SGDM
    }
}
