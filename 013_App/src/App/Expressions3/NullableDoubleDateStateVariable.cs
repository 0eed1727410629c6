/*
 * Keeps an optional date as a number. The inherited field fFY holds the TimeSpanConverter.A value
 * of the date's offset from the time source's f() date, and Value converts it to a DateTime on
 * read and back on write. Table access works in dates through the same conversion, and only the
 * Value setter notifies subscribers.
 */
namespace App.Expressions3
{
    using System;
    using Nullable = System.Nullable<double>;
    using App.Elements;
    using App.Model;
    using App.ResourceLocations;
    using App.Tables;
    using TransformScopes;

    internal class NullableDoubleDateStateVariable
        : ExpressionResultConverter<Nullable, NullableDoubleHandler>
    {
        public NullableDoubleDateStateVariable(StateValueProperty property, ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        public DateTime? Value
        {
            get
            {
                // An empty field stays empty; otherwise the stored number is converted by
                // TimeSpanConverter.A and added to the f() date.
                return (fFY.HasValue)
                    ? new DateTime?(GetRunSpace().GetTimeSource().f() + TimeSpanConverter.A(fFY.Value))
                    : default(DateTime?);
            }
            set
            {
                fFY = (value.HasValue)
                    ? new Nullable(TimeSpanConverter.A(value.Value - GetRunSpace().GetTimeSource().f()))
                    : default(Nullable);
                NotifySubscribers(StateRunSpace.ChangeKind.None, -1);   // Notify listeners
            }
        }

        public override object TableValue(IUnitContext context)
        {
            return Value;
        }

        public override void SetTableValue(object value, IUnitContext context)
        {
            DateTime? dateValue = (DateTime?)value;
            fFY = (dateValue.HasValue)
                ? new Nullable(TimeSpanConverter.A(dateValue.Value - GetRunSpace().GetTimeSource().f()))
                : default(Nullable);
        }
    }
}
