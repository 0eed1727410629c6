using AddInRegistry;
using App.Elements;

namespace App.Commands.Tables;

/// <summary>
/// A watch-tree row for one object of the running model (an object, an agent, a node, a link):
/// its title is the object's name, its value and children come from the object's run space, and
/// values are shown in the units of the run's model.
/// </summary>
internal class ConnectorItem : TreeItemBase
{
	private readonly ElementRunSpace runSpace;

	public ConnectorItem(ElementRunSpace runSpace)
		: base(runSpace.GetRunSpaceContext().GetModelObject())
	{
		this.runSpace = runSpace;
	}

	public override string Title => runSpace.Name;

	/// <summary>
	/// The run space this row shows.
	/// </summary>
	public ElementRunSpace e()
	{
		return runSpace;
	}

	protected override Element GetInstance()
	{
		return runSpace.Definition;
	}

	protected override ElementRunSpace GetRunSpace()
	{
		return runSpace;
	}
}
