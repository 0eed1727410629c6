using App.Model;

namespace App.Elements
{
    /// <summary>
    /// The value of a property that names an event of the model (a timer's triggering event, the
    /// event a step waits for or fires). The name is saved and read back as the property's value.
    /// </summary>
    internal partial class EventNameProperty : PropertyInstance
    {
        public EventNameProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>
        /// The value as a number, as the run's resolvers test it (ElementResolver.ResolveEvent through
        /// ResolvedSlot.TestCondition): 1 when the text names an event, so one that does not resolve is
        /// reported; 0 when it names none (empty or the null string).
        /// </summary>
        protected override Engine.ExpressionValue GetValueCore(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict)
        {
            return new Engine.ExpressionValue(this.n(null) || Csv.NameComparer.AreEqual(HXF.Trim(), Bv().NullString) ? 0.0 : 1.0);
        }
    }
}
