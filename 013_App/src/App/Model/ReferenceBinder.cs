/*
 * Binds a reference to an event: the text left after the path is looked up among the events of the
 * resolved definition, and the possible values list only top-level names.
 */
using System;
using App.Bindings;
using App.Elements;
using App.FunctionBases;

namespace App.Model
{
    /// <summary>
    /// Binds a reference to an event.
    /// </summary>
    internal class ReferenceBinder : ExpressionBinder
    {
        protected override String GetName(Object? sender)
        {
            // The result is cast to EventDefinition, so only event results can be named.
            return ((EventDefinition)sender!).Name;
        }

        protected override Object? FindByName(ElementDefinitionBase attachableTable, String identifier)
        {
            return attachableTable.GetEvents().Find(identifier);
        }

        protected override HarvesterBase ReferenceHarvester
        {
            get { return new ReferenceNameHarvester(); }
        }

        protected override Boolean ShowChildrenInPossibleValues
        {
            get { return false; }
        }
    }
}
