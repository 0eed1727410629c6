/*
 * Specializes the command item for callers that supply only an asynchronous execute handler and an
 * update handler.
 */
using Dorvetec.Subdermal;
using Commands;

namespace App.Adapters
{
    internal class SimpleCommandItem : CommandItem
    {
        public SimpleCommandItem(DorvetecCommand command, CommandItem.ExecuteAsyncHandler handlerExecuteAsync, CommandItem.UpdateHandler handlerUpdate)
            : base(command, null, handlerExecuteAsync, handlerUpdate, null, null)
        { }
    }
}
