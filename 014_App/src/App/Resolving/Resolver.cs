using IObjectRunContext = AutoCompleteProviders.IRunSpaceContext;
using App.Validation;
using Destination = App.Facility.ObjectRunSpace;

namespace App.Resolving
{
    internal class Resolver : ResolverBase
    {
        public Resolver(ResolverContext y, ProcessItem z)
            : base(y, z)
        {
        }

        public IResolution Resolve(IObjectRunContext y, Destination z)
        {
            // Without a chosen index, -1 is passed on.
            return this.Resolve(y, z, -1);
        }

        public IResolution Resolve(IObjectRunContext y, Destination z, int aa)
        {
            // Yields null, not an exception, when the result is not an IResolution.
            return this.A(y, z, aa, (EvaluationResult)null) as IResolution;
        }
    }
}
