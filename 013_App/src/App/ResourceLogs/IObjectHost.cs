using AgentPopulations;

namespace App.ResourceLogs
{
	/// <summary>
	/// A view that shows the items of an object list. The list adds each item through AddObject
	/// and keeps the key the view returns; later refreshes and removals name the item by that key.
	/// </summary>
	internal interface IObjectHost
	{
		object AddObject(IBrowsableObject item);

		void RemoveObject(object key);

		void RefreshObject(object key);
	}
}
