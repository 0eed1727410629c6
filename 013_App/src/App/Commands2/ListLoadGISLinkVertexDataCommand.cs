/*
 * Builds a submenu of the active run's facility tables that TableLinkHelpers.HasCrossingLinks
 * accepts, and each entry invokes the load-vertex-data command with its table. The update handler
 * applies the same test, so the enabled state matches whether the submenu has any entry.
 */
using System.Collections.Generic;
using System.Linq;

using App.Commands;
using App.Support2;
using App.Tables;
using Commands;
using Dorvetec.Subdermal;
using Editing;

namespace App.Commands2
{
    /// <summary>Command to list the link vertex data commands for the links of the active model.</summary>
    class ListLoadGISLinkVertexDataCommand : CommandBase
    {
        /// <summary>Construct this command.</summary>
        public ListLoadGISLinkVertexDataCommand() : base(DorvetecCommand.ListLoadGISLinkVertexData)
        {
        }

        /// <summary>The command long description.</summary>
        public override string LongDescription => LocalizedStrings.ListLoadGISLinkVertexDataLongDescription();

        /// <summary>Handler for updating the menu.</summary>
        public override CommandItem.UpdateHandler UpdateHandler
        {
            get
            {
                return context =>
                {
                    ProjectController controller = context.GetCommandManager().GetController();
                    bool firstLinkFound = false;
                    // With no active run this gives null, the loop runs over an empty sequence and
                    // the command stays disabled.
                    IEnumerable<Table2>? links = controller.ActiveRun?.GetFacility().GetTables();
                    foreach (Table2 gisLink in links ?? Enumerable.Empty<Table2>())
                    {
                        if (TableLinkHelpers.HasCrossingLinks(gisLink))
                        {
                            firstLinkFound = true;
                            // One match is enough to enable the command, so the remaining tables
                            // are not tested.
                            break;
                        }
                    }

                    context.SetEnabled(firstLinkFound);
                };
            }
        }

        /// <summary>Handler for harvesting values from the command environment for menu.</summary>
        public override CommandItem.ValueHandler HarvestValuesHandler
        {
            get
            {
                return delegate (CommandItem context)
                {
                    List<IMenuItem> commandEntries = new List<IMenuItem>();
                    IEnumerable<Table2>? links = context.GetCommandManager().GetController().ActiveRun?.GetFacility().GetTables();
                    foreach (Table2 gisLink in links ?? Enumerable.Empty<Table2>())
                    {
                        if (TableLinkHelpers.HasCrossingLinks(gisLink))
                        {
                            // The table travels as the entry's value; the load command reads it
                            // back through GetCurrentValue and ignores anything that is not a
                            // Table2.
                            commandEntries.Add(new CommandMenuItem(gisLink.Name, Dorvetec.Subdermal.DorvetecCommand.LoadGISLinkVertexData, gisLink));
                        }
                    }

                    // The list is empty when there is no active run or no matching table.
                    return commandEntries;
                };
            }
        }
    }
}
