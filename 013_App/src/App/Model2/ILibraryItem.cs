/*
 * Named library entry with a Guid identity that reports changes both through its own Changed event
 * and through INotifyPropertyChanged, and supplies thumbnails at a requested size.
 */
using System.Drawing;
using System;
using System.ComponentModel;
using PropertyGrid;

namespace App.Model2
{
	internal interface ILibraryItem : INotifyPropertyChanged 
	{
		event Action<ILibraryItem> Changed;
		string Name { get; }
		string Description { get; }
		Guid UniqueID { get; }
		IGridObject PropertyGridObject { get; }

		Image GetOrCreateThumbnail(AgentPopulations.IHostProvider camera, int width, int height);
	}
}
