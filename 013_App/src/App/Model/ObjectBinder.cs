/*
 * Binds a reference to a process. Only a text that resolves fully to a path owned by a process not
 * bound to an interface process succeeds, and the target is then the path link itself. The
 * possible values list only top-level names.
 */
using System;
using App.Bindings;
using App.Elements;
using App.Facility;

namespace App.Model
{
    /// <summary>
    /// Binds a reference to a process.
    /// </summary>
    internal class ObjectBinder : ExpressionBinder
    {
        protected override String GetName(Object? sender)
        {
            if (sender is ProcessElement process)
            {
                return process.Name;
            }
            // Anything that is not a process contributes no name, leaving only the path text.
            return null!;
        }

        protected override Object? FindByName(ElementDefinitionBase attachableTable, String identifier)
        {
            if (String.IsNullOrWhiteSpace(identifier))
            {
                if (this.GetEvalState().GetReference().Owner is ProcessElement validOwner)
                {
                    if (!validOwner.IsInterfaceProcessBound())
                    {
                        return this.GetEvalState().GetReference();
                    }
                }
            }
            return null;
        }

        protected override HarvesterBase ReferenceHarvester
        {
            get { return new ObjectNameHarvester(); }
        }

        protected override Boolean ShowChildrenInPossibleValues
        {
            get { return false; }
        }
    }
}
