/*
 * Bundles a ray, a construction host and a flag. View and NodesOnly read the host and the flag.
 */
using AldaLix;

namespace AgentPopulations
{
    internal struct RayHit
    {
        public Ray Ray;
        public App.Model2.IConstructionHost Target;
        public bool Flag;

        public App.Model2.IConstructionHost View { get { return Target; } }

        public bool NodesOnly { get { return Flag; } }

        public RayHit(Ray ray, App.Model2.IConstructionHost target) : this(ray, target, false)
        {
        }

        public RayHit(Ray ray, App.Model2.IConstructionHost target, bool flag)
        {
            Ray = ray;
            Target = target;
            Flag = flag;
        }

        /// <summary>
        /// Has a default ray, no host and the flag false.
        /// </summary>
        public static readonly RayHit None = new RayHit(default(Ray), null);
    }
}
