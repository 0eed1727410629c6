/*
 * Holds a construction host with two rays. View, Start and End read Host, First and Second.
 */
using AldaLix;

namespace AgentPopulations
{
    internal struct RayPair
    {
        public App.Model2.IConstructionHost Host;
        public Ray First;
        public Ray Second;

        public App.Model2.IConstructionHost View { get { return Host; } }

        public Ray Start { get { return First; } }

        public Ray End { get { return Second; } }

        public RayPair(App.Model2.IConstructionHost host, Ray first, Ray second)
        {
            Host = host;
            First = first;
            Second = second;
        }
    }
}
