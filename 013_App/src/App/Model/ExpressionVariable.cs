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

namespace App.Model
{
    /// <summary>
    /// A state that holds a reference to a list (saved as "ListReferenceState"); like the other
    /// reference states it has no numeric data type.
    /// </summary>
    internal class ListReferenceStateDefinition : StateVariable2
    {
        public ListReferenceStateDefinition(string name, bool isReadOnly, bool isPrivate)
            : base(name, isReadOnly, isPrivate, NumericDataType.None)
        {
        }
    }
}
