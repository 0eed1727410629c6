/*
 * Gets a TransporterRunSpace for a run context and destination by calling A with no element run
 * space and casting what it returns; the overload without aa defaults it.
 */
using IObjectRunContext = AutoCompleteProviders.IRunSpaceContext;
using App.Validation;
using Destination = App.Facility.ObjectRunSpace;
using ObjectNameProperty = App.Properties.ObjectNameProperty;
using TransporterPropertyDefinition = App.Tokens.TransporterPropertyDefinition;
using TableRow = App.Model.TableRow;
using TransporterRunSpace = App.Transporters.TransporterRunSpace;
using ElementRunSpace = App.Elements.ElementRunSpace;

namespace App.Resolving
{
    internal class Resolver : ObjectNameProperty
    {
        /// <summary>
        /// Holds no state of its own; both arguments go straight to the base constructor.
        /// </summary>
        public Resolver(TransporterPropertyDefinition y, TableRow z)
            : base(y, z)
        {
        }

        public TransporterRunSpace Resolve(IObjectRunContext y, Destination z)
        {
            // Callers without an aa value get -1, so both overloads share one path.
            return this.Resolve(y, z, -1);
        }

        /// <summary>
        /// The element run space passed to A is always null here, so only the context, destination
        /// and aa vary between calls.
        /// </summary>
        public TransporterRunSpace Resolve(IObjectRunContext y, Destination z, int aa)
        {
            // Yields null, not an exception, when the result is not a TransporterRunSpace.
            return this.A(y, z, (ElementRunSpace)null, aa) as TransporterRunSpace;
        }
    }
}
