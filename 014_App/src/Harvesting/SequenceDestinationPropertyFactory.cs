/*
 * Registers SequenceDestinationProperty with the property factory system under two keys. Both
 * "SequenceDestinationProperty" and "TransferNodeProperty" build a SequenceDestinationProperty
 * from the given name, so definitions stored under either key load as the same type.
 */
using Factories;
using System;
using System.Collections.Generic;
using Elements;

namespace Harvesting
{
    class SequenceDestinationPropertyFactory : IFactoryRegistry
    {
        public List<ResultFactory> DefinitionList
        {
            get
            {
                var factories = new List<ResultFactory>();
                ResultFactory factory;

                // ResultFactory is a struct, so each entry is copied into the list and reusing the
                // variable leaves earlier entries unchanged.
                factory = default(ResultFactory);
                factory.FactoryKey = "SequenceDestinationProperty";
                factory.FactoryMethod = new Func<string, Bindings2.pr>(_ => new App.Validation.SequenceDestinationProperty(_));
                factories.Add(factory);

                factory = default(ResultFactory);
                factory.FactoryKey = "TransferNodeProperty";
                factory.FactoryMethod = new Func<string, Bindings2.pr>(_ => new App.Validation.SequenceDestinationProperty(_));
                factories.Add(factory);

                return factories;
            }
        }
    }
}
