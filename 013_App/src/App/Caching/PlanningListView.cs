namespace App.Caching;

/// <summary>
/// This holds the plan results log info.
/// </summary>
internal class PlanningListView : App.ViewStates.StateObservationSource
{
	/// <summary>Constructor.</summary>
	public PlanningListView(global::Commands.ProjectController wiObjectView, AddInRegistry.ExperimentRunner wiParent)
		: base(wiObjectView, wiParent)
	{
	}
	
	/// <summary>This gets the log from given project.</summary>
	protected override global::App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner wiProject)
	{
		// Planning entries are read from the project's plan results writer.
		return wiProject.PlanResultsWriter();
	}

	/// <summary>Gets the prefix for the log.</summary>
	protected override string LogNamePrefix
	{
		get
		{
			// Prefix that identifies the planning logs among log names.
			return "Planning";
		}
	}

	/// <summary>Gets the label update command.</summary>
	public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand
	{
		get
		{
			// Command raised to refresh the plan results status label.
			return Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;
		}
	}

	/// <summary>Gets the empty list message.</summary>
	public override string EmptyListNotification
	{
		get
		{
			return App.Support2.LocalizedStrings.StateObservationLogPlanningEmptyListNotification;
		}
	}
}
