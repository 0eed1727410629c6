/*
 * Creates and initializes a step for a process, returning a StepContext.
 */
namespace Licensing
{
    internal interface IStepFactory
    {
        StepContext CreateAndInitStep(App.Processing.tW process, Bj options);
    }
}
