/*
 * Supplies the values the base array initializer asks for: one for a single property and one for
 * each index of a repeat group, each found by evaluating the property with no run-space context. A
 * result whose ResultType is 0 passes through, and any other result is replaced by 0.0.
 */
namespace App.Expressions3
{
    internal class ArrayValueInitializer : App.Tables.ArrayInitializationBase<StateTag, IntegerValueHandler>
    {
        public ArrayValueInitializer(App.Model.StateValueProperty eventData, App.Elements.ElementRunSpace property) : base(eventData, property) { }

        protected override Engine.ExpressionValue GetTableValueForArrayInitialization(App.Model.PropertyInstance eventData, App.Facility.ObjectRunSpace definition)
        {
            Engine.ExpressionValue number = (Engine.ExpressionValue)eventData.F((AutoCompleteProviders.IRunSpaceContext)null, definition);

            if (number.ResultType == 0) return number;

            return (Engine.ExpressionValue)0.0;
        }

        protected override Engine.ExpressionValue GetRepeatGroupValueForArrayInitialization(App.Bindings.ResolvedSlot<App.Model.PropertyInstance> prop, int index, App.Facility.ObjectRunSpace definition)
        {
            // The index picks which repeat of the group is evaluated; the same ResultType check as
            // for a single property then applies.
            Engine.ExpressionValue number = (Engine.ExpressionValue)prop.Evaluate((AutoCompleteProviders.IRunSpaceContext)null, definition, index);

            if (number.ResultType == 0) return number;

            return (Engine.ExpressionValue)0.0;
        }
    }
}
