/*
 * A menu command whose enabled state follows whether a run is active. Executing it calls cjO.O()
 * on the model view container, and does nothing when the controller returns no container.
 */
using Commands;
using App.Support2;

namespace App.Commands2
{
    class OpenUserScriptsCommand2 : CommandBase
    {
        public OpenUserScriptsCommand2() : base(Dorvetec.Subdermal.DorvetecCommand.OpenUserScriptsInExplorer)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                // The enabled state is set only while the item is available, so an unavailable
                // item keeps its earlier enabled state.
                if (item.IsAvailable())
                {
                    item.SetEnabled(item.GetCommandManager().GetContext().ActiveRun != null);
                }
            };

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) => item.GetCommandManager().GetContext().GetModelViewContainer()?.cjO.O();

        public override string ShortDescription
            => LongDescription;

        public override string LongDescription
            => LocalizedStrings.OpenCodeDirectoryInExplorerLongDescription();
    }
}
