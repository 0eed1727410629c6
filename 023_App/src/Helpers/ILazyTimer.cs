namespace Helpers
{
    /// <summary>
    /// A timer that fires once after its timeout; touching it starts the timeout again.
    /// </summary>
    internal interface ILazyTimer
    {
        void Touch();
    }
}
