using App.Model;

namespace App.Tables
{
    /// <summary>
    /// The value of a table property (TableProperty): the name of the table a step or object
    /// reads its rows from. The name is saved and read back as the property's value.
    /// </summary>
    internal partial class CellReferenceEvaluator : PropertyInstance
    {
        public CellReferenceEvaluator(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
