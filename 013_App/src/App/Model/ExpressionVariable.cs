using Dorvetec.DorvetecEnums;

namespace App.Model
{
    /// <summary>
    /// A state that holds a reference (saved as "StockReservationReferenceState"); like the other
    /// reference states it has no numeric data type, and expressions go on through its members.
    /// </summary>
    internal class ExpressionVariable : StateVariable2
    {
        public ExpressionVariable(string name, bool isReadOnly, bool isPrivate)
            : base(name, isReadOnly, isPrivate, NumericDataType.None)
        {
        }
    }
}
