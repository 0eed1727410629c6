/*
 * Makes removing a link from a network undoable: Do tells the network the link was removed and
 * Undo tells it the link was added back, always with the network and link captured at
 * construction.
 */
using App.Containers;
using App.Inventory;
using Commands;
using Editing;
using App.Support2;

namespace App.EditHelpers;

/// <summary>Undo behavior for removing a link from a network.</summary>
internal class ConnectItemCommand : IUndoableAction
{
    private NetworkElementInstance network;
    private NetworkLink link;

    public ConnectItemCommand(NetworkElementInstance network, NetworkLink link)
    {
        this.network = network;
        this.link = link;
    }

    public void Do()
    {
        network.OnLinkRemoved(link);
    }

    public void Undo()
    {
        network.OnLinkAdded(link);
    }

    public override string ToString()
    {
        // Argument 0 of the format string is the link name and argument 1 the network name.
        return string.Format(LocalizedStrings.RemoveLinkFromNetwork(), link.Name, network.Name);
    }
}
