/*
 * Exposes object-name property lookups as transporter run spaces; the two-argument overload
 * supplies index -1 and defers to the indexed one.
 */
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Transporters;
using AutoCompleteProviders;

namespace App.Tokens
{
    internal class RequestDispatcher : ObjectNameProperty
    {
        public RequestDispatcher(TransporterPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public TransporterRunSpace Invoke(IRunSpaceContext context, ObjectRunSpace runSpace)
        {
            return Invoke(context, runSpace, -1);
        }

        public TransporterRunSpace Invoke(IRunSpaceContext context, ObjectRunSpace runSpace, int index)
        {
            // Passes no element run space; the as cast returns null whenever the inherited call
            // yields anything other than a TransporterRunSpace.
            return A(context, runSpace, (ElementRunSpace)null, index) as TransporterRunSpace;
        }
    }
}
