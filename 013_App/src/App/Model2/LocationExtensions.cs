/*
 * Computes the offset from an attached object's position to the location of the run space it
 * belongs to. It also offers three aliases used by the displays.
 */
using AldaLix;

namespace App.Model2
{
    internal static class LocationExtensions
    {
        public static Vector3 GetAttachmentOffset(this IAttachable attachable, App.Facility.ObjectRunSpace runSpace)
        {
            // The result is zero unless a run space is given, the attachable has an attached
            // object, and the given run space is not an agent. The attached object must be an
            // App.Elements.Element, or the cast throws.
            if (runSpace != null && attachable.AttachedObject != null && !((object)runSpace is AgentModel.Agent2))
            {
                runSpace = (object)((App.Elements.Element)attachable.AttachedObject).GetRunSpace(runSpace) as App.Facility.ObjectRunSpace;
                // What counts is the attached element's own run space. The result is zero when
                // there is none, or when it is an agent marked as a population's static parent.
                // Otherwise the double-precision difference runSpace.Location minus GRb is copied
                // component by component into a Vector3.
                if (!(((object)runSpace as AgentModel.Agent2)?.IsAgentPopulationStaticParent ?? false) && runSpace != null)
                {
                    App.Memory.DoubleVector3 delta = runSpace.Location - attachable.AttachedObject.GRb;
                    return new Vector3(delta.bGL, delta.bGl, delta.bGM);
                }
            }
            return Vector3.ZERO;
        }

        // The displays reach the same offset under these names.
        public static Vector3 A(IAttachable attachable, App.Facility.ObjectRunSpace runSpace) => GetAttachmentOffset(attachable, runSpace);

        public static Vector3 GetOffset(IAttachable attachable, App.Facility.ObjectRunSpace runSpace) => GetAttachmentOffset(attachable, runSpace);

        public static Vector3 GetLocationOffset(IAttachable attachable, App.Facility.ObjectRunSpace runSpace) => GetAttachmentOffset(attachable, runSpace);
    }
}
