/*
 * Translates an element's icon index into the ColumnKind of the same name, which TreeItemBase.Type
 * uses to classify watch rows. The mapping is a plain switch with one case per supported icon. Any
 * icon index not listed returns null, and the caller picks the fallback, as TreeItemBase.Type does
 * with UserDefined.
 */
using App.ViewStates;
using Dorvetec;

namespace Editing;

internal static class ElementIconMapper
{
	/// <summary>
	/// Pure lookup with no state; for example, ElementIconIndex.StorageBin gives
	/// ColumnKind.StorageBin. The nullable result lets an unknown index be told apart from the
	/// explicit UserDefined case.
	/// </summary>
	public static ColumnKind? MapIconIndex(ElementIconIndex iconIndex)
	{
		switch (iconIndex)
		{
		case ElementIconIndex.Activity:
			return ColumnKind.Activity;
		case ElementIconIndex.BatchLogic:
			return ColumnKind.BatchLogic;
		case ElementIconIndex.Failure:
			return ColumnKind.Failure;
		case ElementIconIndex.Material:
			return ColumnKind.Material;
		case ElementIconIndex.Monitor:
			return ColumnKind.Monitor;
		case ElementIconIndex.Network:
			return ColumnKind.Network;
		case ElementIconIndex.Operation:
			return ColumnKind.Operation;
		case ElementIconIndex.OutputStatistic:
			return ColumnKind.OutputStatistic;
		case ElementIconIndex.RoutingGroup:
			return ColumnKind.RoutingGroup;
		case ElementIconIndex.StateStatistic:
			return ColumnKind.StateStatistic;
		case ElementIconIndex.Station:
			return ColumnKind.Station;
		case ElementIconIndex.TallyStatistic:
			return ColumnKind.TallyStatistic;
		case ElementIconIndex.Timer:
			return ColumnKind.Timer;
		case ElementIconIndex.Process:
			return ColumnKind.Process;
		case ElementIconIndex.Token:
			return ColumnKind.Token;
		case ElementIconIndex.Storage:
			return ColumnKind.Storage;
		case ElementIconIndex.CostCenter:
			return ColumnKind.CostCenter;
		case ElementIconIndex.Container:
			return ColumnKind.Container;
		case ElementIconIndex.Regulator:
			return ColumnKind.Regulator;
		case ElementIconIndex.TaskSequence:
			return ColumnKind.TaskSequence;
		case ElementIconIndex.ChangeoverLogic:
			return ColumnKind.ChangeoverLogic;
		case ElementIconIndex.Inventory:
			return ColumnKind.Inventory;
		case ElementIconIndex.ConstraintLogic:
			return ColumnKind.ConstraintLogic;
		case ElementIconIndex.PeriodicStatistic:
			return ColumnKind.PeriodicStatistic;
		case ElementIconIndex.NeuralNetwork:
			return ColumnKind.NeuralNetwork;
		case ElementIconIndex.PathPlanner:
			return ColumnKind.PathPlanner;
		case ElementIconIndex.Counter:
			return ColumnKind.Counter;
		case ElementIconIndex.StorageBin:
			return ColumnKind.StorageBin;
		case ElementIconIndex.StorageArea:
			return ColumnKind.StorageArea;
		case ElementIconIndex.BillOfMaterials:
			return ColumnKind.BillOfMaterials;
		case ElementIconIndex.BillOfMaterialsGroup:
			return ColumnKind.BillOfMaterialsGroup;
		case ElementIconIndex.UserDefined:
			return ColumnKind.UserDefined;
		case ElementIconIndex.StockQuant:
			return ColumnKind.StockQuant;
		// Any index value without its own case ends up here, including numeric values cast from
		// IconIndex that name no enum member.
		default:
			return null;
		}
	}
}
