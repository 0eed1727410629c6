using App.Elements;
using Targets;

namespace App.Model
{
    /// <summary>
    /// Creates the state (data item) that an add or change command puts into a table, a token or a
    /// model. The callers disagree on what the state is created for: the table views pass the
    /// table's scope, the token and state views the owning definition; both are given here.
    /// </summary>
    internal interface IDataItemFactory
    {
        StateVariable2 Create(ElementCollection scope);

        StateVariable2 Create(ElementDefinitionBase owner);
    }
}
