/*
 * Gives access to an element's definitions: its properties, states, events and element functions,
 * each through its own collection.
 */
namespace GalteZa
{
    public interface IElementSchema
    {
        IPropertyDefinitions PropertyDefinitions { get; }

        IStateDefinitions StateDefinitions { get; }

        IEventDefinitions EventDefinitions { get; }

        IElementFunctions ElementFunctions { get; }
    }
}
