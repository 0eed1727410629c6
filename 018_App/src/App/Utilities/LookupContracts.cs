/*
 * Declares lookup contracts: LookupOption picks exact or nearest matching, LookupResolver maps a
 * name to a property, and two interfaces expose a factory list and the values under a facility
 * model.
 */
using System.Collections.Generic;

namespace App.Utilities
{
    public enum LookupOption
    {
        Exact,
        Nearest
    }

    internal delegate Outflow.BaseProperty LookupResolver(string name);

    internal interface IFactoryRegistry
    {
        /// <summary>
        /// Factories is a mutable List, so callers can add or remove entries through the registry.
        /// </summary>
        List<ResolverEntry> Factories { get; }
    }

    public interface ILookupValueProvider
    {
        string[] GetValuesUnder(App.Processing.FacilityModel facilityModel);
    }
}
