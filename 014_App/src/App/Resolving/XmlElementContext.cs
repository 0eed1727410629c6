using ElementOwner = AddInRegistry.SimulationRun;
using ModelObject = App.Elements.Element;
using Dorvetec;
using ElementRunSpace = App.Elements.ElementRunSpace;
using Destination = App.Facility.ObjectRunSpace;
namespace App.Resolving
{
    /// <summary>
    /// Passes destination, owner and model object unchanged to the ElementRunSpace constructor.
    /// </summary>
    internal class XmlElementContext : ElementRunSpace
    {
        #region Construction/Destruction

        public XmlElementContext(Destination destination, ElementOwner owner, ModelObject modelObject) : base(destination, owner, modelObject)
        {
        }

        #endregion
    }
}
