using App.Model;

namespace PropertyGrid
{
	/// <summary>
	/// An object that is capable of being displayed in the UI with properties.
	/// </summary>
	interface IGridObject
	{
		string GetGridObjectClassName();

		string GetGridObjectDescription();

		string GetGridObjectInstanceName();

		/// <summary>
		/// Has the same signature as IGridItemListProvider.GetGridPropertyItemList.
		/// </summary>
		GridItemList GetGridPropertyItemList(GridItemList initialList, PropertyGridContext propertyBagDefinition);
	}

	interface IOwnershipCheck
	{
		bool IsOwnedBy(PropertyGridContext p0);
	}
}
