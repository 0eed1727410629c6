using IObjectRunContext = AutoCompleteProviders.IRunSpaceContext;
using App.Validation;
using Destination = App.Facility.ObjectRunSpace;
using ResolverBase = App.Properties.ObjectNameProperty;
using ResolverContext = App.Tokens.TransporterPropertyDefinition;
using ProcessItem = App.Model.TableRow;
using IResolution = App.Transporters.TransporterRunSpace;
using EvaluationResult = App.Elements.ElementRunSpace;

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
            return this.A(y, z, (EvaluationResult)null, aa) as IResolution;
        }
    }
}
