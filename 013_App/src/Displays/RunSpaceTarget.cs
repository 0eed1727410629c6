/*
 * Tags a drawing element with its run space, so the run space can be read back and its name shown
 * as the object tip; the reported position is always zero.
 */
using AgentPopulations;
using App.Facility;

namespace Displays
{
    /// <summary>
    /// Simple source object just giving back entity. 
    /// </summary>
    internal class RunSpaceTarget : IPositionedObject, IObjectTipProvider
    {
        public RunSpaceTarget(ObjectRunSpace runSpace)
        {
            this.runSpace = runSpace;
        }

        public AldaLix.Vector3 Position => AldaLix.Vector3.ZERO;

        public string ObjectTip => runSpace.Name;

        /// <summary>
        /// Offsets are ignored.
        /// </summary>
        public void Offset(AldaLix.Vector3 offset, SymbolAlignment alignment)
        {
        }

        private ObjectRunSpace runSpace;

        public ObjectRunSpace GetRunSpace()
        {
            return runSpace;
        }
    }
}
