/*
 * Adds nothing to ElementRunSpace; its constructor passes the owner, run and element unchanged to
 * the base constructor.
 */
namespace App.Facility
{
    internal class ContextualReader : global::App.Elements.ElementRunSpace
    {
        public ContextualReader(ObjectRunSpace owner, global::AddInRegistry.SimulationRun run, global::App.Elements.Element element) : base(owner, run, element)
        {
        }
    }
}
