/*
 * Holds one boolean state value in the inherited field fFY. The Value setter stores it and
 * notifies subscribers, while TableValue and SetTableValue read and write the same field with no
 * notification.
 */
namespace App.Expressions3
{
    using App.Elements;
    using App.Model;
    using App.Tables;

    internal class BooleanStateVariable
        : ExpressionResultConverter<bool, BooleanValueHandler>
    {
        public BooleanStateVariable(StateValueProperty property, ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        public bool Value
        {
            get
            {
                return fFY;
            }
            set
            {
                fFY = value;
                NotifySubscribers(StateRunSpace.ChangeKind.None, -1);   // Notify listeners
            }
        }

        public bool GetBooleanValue() => Value;

        public override object TableValue(IUnitContext context)
        {
            return fFY;
        }

        public override void SetTableValue(object value, IUnitContext context)
        {
            // Expects a boxed bool, since unboxing null or another type throws; no subscribers are
            // notified here, unlike the Value setter.
            fFY = (bool)value;
        }
    }
}
