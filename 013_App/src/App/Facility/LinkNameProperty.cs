/*
 * Resolves a link property's value against a run-space context and an optional row index,
 * returning the result only when it is a LinkRuntime and null otherwise.
 */
#pragma warning disable 1591

namespace App.Facility
{
    using App.Properties;
    using App.Containers;

    internal class LinkNameProperty : ObjectNameProperty
    {
        public LinkNameProperty(LinkPropertyDefinition aa, App.Model.TableRow ab) : base(aa, ab)
        {
        }

        public LinkRuntime ResolveRow(AutoCompleteProviders.IRunSpaceContext aa, ObjectRunSpace ab)
        {
            // Passes -1 as the row index instead of a caller-given one.
            return ResolveRowAt(aa, ab, -1);
        }

        public LinkRuntime ResolveRowAt(AutoCompleteProviders.IRunSpaceContext aa, ObjectRunSpace ab, int ac)
        {
            return A(aa, ab, null, ac) as LinkRuntime;
        }
    }
}

#pragma warning restore 1591
