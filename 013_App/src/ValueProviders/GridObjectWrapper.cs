/*
 * Wraps another grid object and passes its class name, description and instance name through
 * unchanged. Every grid item that the inner object supplies is marked read-only, so the wrapper
 * shows the inner object's properties without letting them be edited.
 */
using GalteZa;
using PropertyGrid;

namespace ValueProviders
{
	internal class GridObjectWrapper : IGridObject
	{
		public GridObjectWrapper(IGridObject innerObject)
		{
			this.innerObject = innerObject;
		}

		public IGridObject GetInnerObject()
		{
			return this.innerObject;
		}

		public string GetGridObjectClassName()
		{
			return this.innerObject.GetGridObjectClassName();
		}

		public string GetGridObjectDescription()
		{
			return this.innerObject.GetGridObjectDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return this.innerObject.GetGridObjectInstanceName();
		}

		public GridItemList GetGridPropertyItemList(GridItemList itemList, App.Model.PropertyGridContext context)
		{
			// Items are flagged in whatever list the inner object returns, and that same list is
			// passed back to the caller.
			GridItemList filteredItemList = this.innerObject.GetGridPropertyItemList(itemList, context);
			foreach (PropertyGridItem current in filteredItemList)
			{
				current.SetReadOnly(true);
			}
			return filteredItemList;
		}

		private readonly IGridObject innerObject;
	}
}
