/*
 * Grid row for one table name in the import sequence. Its class name and description are both the
 * fixed text "TableImportSequence", while its instance name and ToString give the stored name. Its
 * property list adds three categories and a single read-only Name entry, which shows the stored
 * name and reads it through GetGridName.
 */
using AddInContexts;
using App.Model;
using PropertyGrid;
using ValueProviders;

namespace App.Commands.Tables;

internal class TableImportItem : IGridObject
{
	private string name;

	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	public string GetGridObjectClassName()
	{
		return "TableImportSequence";
	}

	public string GetGridObjectDescription()
	{
		return "TableImportSequence";
	}

	public string GetGridObjectInstanceName()
	{
		return GetName();
	}

	public override string ToString()
	{
		return GetName();
	}

	public GridItemList GetGridPropertyItemList(GridItemList basiclist, PropertyGridContext selectioncontext)
	{
		PropertyGridItem ls = basiclist.AddCategory(ResourceStrings.DE());
		ls.A(false);
		basiclist.AddCategory(ResourceStrings.Da());
		basiclist.AddCategory(ResourceStrings.cX());
		PropertyGridItem ls2 = new PropertyGridItem("Name", ls, GetName(), GetName(), Dorvetec.PropertyGridFeel.edit, "", new GridPropertyBase<string>(GetGridName));
		ls2.SetReadOnly(true);
		basiclist.Add(ls2);
		return basiclist;
	}

	private string GetGridName()
	{
		return GetName();
	}
}
