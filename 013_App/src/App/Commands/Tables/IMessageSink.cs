/*
 * A table view host that can also add and clear messages.
 */
using App.ViewStates;

namespace App.Commands.Tables
{
    internal interface IMessageSink : ITableViewHost
    {
        void AddMessage(string message);
        void ClearMessage();
    }
}
