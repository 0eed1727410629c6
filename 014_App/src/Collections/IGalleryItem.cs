/*
 * Declares a gallery entry with a name, a description, a Guid, a property grid object and a
 * thumbnail made at a requested size, followed by a five-value ItemState enum.
 */
namespace Collections;
using IDisplayHost = AgentPopulations.IHostProvider;
using System.Drawing;
using System.ComponentModel;
using IGridObject = PropertyGrid.IGridObject;
internal interface IGalleryItem : INotifyPropertyChanged
{
    string Name { get; }
    string Description { get; }
    Image GetOrCreateThumbnail(IDisplayHost host, int width, int height);
    /// <summary>
    /// Changed passes the item itself and is raised separately from PropertyChanged.
    /// </summary>
    event System.Action<IGalleryItem> Changed;
    System.Guid UniqueID { get; }
    IGridObject PropertyGridObject { get; }
}

internal enum ItemState
{
    Option0,
    Option1,
    Option2,
    Option3,
    Option4,
}
