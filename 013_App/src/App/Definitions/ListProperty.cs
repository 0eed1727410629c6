/*
 * Wraps a transporter list property definition and its table row as a view, passing both unchanged
 * to the base.
 */
using App.Model;
using App.Properties;
using App.Tokens;

namespace App.Definitions
{
    internal class ListProperty : ViewBase<TransporterListPropertyDefinition>
    {
        public ListProperty(TransporterListPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }
    }
}
