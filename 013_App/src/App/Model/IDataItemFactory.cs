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

    /// <summary>
    /// Creates the property that an add or change-to command puts into a table, for the table's
    /// scope (the menus of property types carry one as their value).
    /// </summary>
    internal interface IPropertyFactory
    {
        PropertyDefinition Create(ElementCollection scope);
    }

    /// <summary>
    /// Creates a new state of one registered kind, through the creator StateVariable2.StateRegistry
    /// holds under its XML name, named by that XML name and made unique in the table or owner it
    /// is created for.
    /// </summary>
    internal abstract class RegisteredStateFactory : IDataItemFactory
    {
        private readonly string xmlName;

        protected RegisteredStateFactory(string xmlName)
        {
            this.xmlName = xmlName;
        }

        public StateVariable2 Create(ElementCollection scope)
        {
            return CreateNamed(scope.GetUniqueName(xmlName));
        }

        public StateVariable2 Create(ElementDefinitionBase owner)
        {
            return CreateNamed(owner.GetStates().GetUniqueName(xmlName));
        }

        private StateVariable2 CreateNamed(string name)
        {
            foreach (StateVariable2.StateRegistration registration in StateVariable2.StateRegistry)
            {
                if (registration.XmlName == xmlName)
                {
                    return registration.Creator(name);
                }
            }
            return null;
        }
    }

    internal sealed class DiscreteStateFactory : RegisteredStateFactory
    {
        public DiscreteStateFactory() : base("DiscreteState") { }
    }

    internal sealed class IntegerStateFactory : RegisteredStateFactory
    {
        public IntegerStateFactory() : base("IntegerState") { }
    }

    internal sealed class BooleanStateFactory : RegisteredStateFactory
    {
        public BooleanStateFactory() : base("BooleanState") { }
    }

    internal sealed class DateTimeStateFactory : RegisteredStateFactory
    {
        public DateTimeStateFactory() : base("DateTimeState") { }
    }

    internal sealed class LevelStateFactory : RegisteredStateFactory
    {
        public LevelStateFactory() : base("LevelState") { }
    }

    /// <summary>A level with acceleration is the registry's movement state.</summary>
    internal sealed class LevelWithAccelerationStateFactory : RegisteredStateFactory
    {
        public LevelWithAccelerationStateFactory() : base("MovementState") { }
    }

    internal sealed class ListStateFactory : RegisteredStateFactory
    {
        public ListStateFactory() : base("ListState") { }
    }

    internal sealed class StringStateFactory : RegisteredStateFactory
    {
        public StringStateFactory() : base("StringState") { }
    }

    internal sealed class ListReferenceStateFactory : RegisteredStateFactory
    {
        public ListReferenceStateFactory() : base("ListReferenceState") { }
    }

    internal sealed class StockReservationReferenceStateFactory : RegisteredStateFactory
    {
        public StockReservationReferenceStateFactory() : base("StockReservationReferenceState") { }
    }

    /// <summary>The table foreign key state, the default a table's add command creates.</summary>
    internal sealed class DefaultCreationRequest : RegisteredStateFactory
    {
        public DefaultCreationRequest() : base("ForeignKeyState") { }
    }

    /// <summary>
    /// Creates an element reference state to elements of the given definition (null: any element),
    /// for the given model.
    /// </summary>
    internal sealed class ObjectCreationRequest : IDataItemFactory
    {
        private const string BaseName = "ElementReferenceState";
        private readonly ElementDefinitionBase definition;

        public ObjectCreationRequest(ElementDefinitionBase definition, App.Facility.FacilityModel model)
        {
            this.definition = definition;
        }

        public StateVariable2 Create(ElementCollection scope)
        {
            return new ElementReferenceProperty2(scope.GetUniqueName(BaseName), false, false, definition);
        }

        public StateVariable2 Create(ElementDefinitionBase owner)
        {
            return new ElementReferenceProperty2(owner.GetStates().GetUniqueName(BaseName), false, false, definition);
        }
    }
}
