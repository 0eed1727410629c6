/*
 * Holds one optional date state in the inherited field fFY. The Value setter stores it and
 * notifies subscribers, while TableValue and SetTableValue read and write the field directly with
 * no notification.
 */
namespace App.Expressions3
{
    using System;
    using App.Elements;
    using App.Model;
    using App.Tables;

    internal class NullableDateTimeStateVariable
        : ExpressionResultConverter<DateTime?, NullableDateTimeHandler>
    {
        public NullableDateTimeStateVariable(StateValueProperty property, ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        public DateTime? Value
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

        public override object TableValue(IUnitContext context)
        {
            return fFY;
        }

        public override void SetTableValue(object value, IUnitContext context)
        {
            // The cast accepts null or a boxed DateTime; any other type throws.
            fFY = (DateTime?)value;
        }
    }
}
