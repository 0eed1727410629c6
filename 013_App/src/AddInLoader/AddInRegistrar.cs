/*
 * Builds the add-in collections from one set of directories and stores each one against the given
 * ModelContext, using the static setter of the class that consumes it. Every list gets the same
 * directories, monitor and kernel, and the lists are built one after another in the order written.
 */
using AgentStatistics;
using AddInRegistry;
using App.Diagnostics;
using App.Experimentation;
using App.FunctionBases;
using App.ModelHelper;
using App.Support;
using App.Tokens;
using GalteZa.Extensions;
using Resources;

namespace AddInLoader
{
  internal class AddInRegistrar
  {
    /// <summary>
    /// modelMonitor may be null. The loader code passes it along and guards each log call with a
    /// null-conditional.
    /// </summary>
    public static void RegisterAddIns(string[] directories, ILogSink modelMonitor, ModelContext kernel, IExperimentationAddInDefinition addIn)
    {
      StepDefinitionList steps = new StepDefinitionList(directories, modelMonitor, kernel);
      StepDefinition.SetDefinitionData(kernel, steps);

      ElementDefinitionList elements = new ElementDefinitionList(directories, modelMonitor, kernel);
      UserElementDefinition.StoreDefinition(kernel, elements);

      SelectionRuleDefinitionList selectionRules = new SelectionRuleDefinitionList(directories, modelMonitor, kernel);
      SelectionRuleType.SetDefinitionList(kernel, selectionRules);

      TravelSteeringDefinitionList travelSteering = new TravelSteeringDefinitionList(directories, modelMonitor, kernel);
      TravelSteeringType.SetDefinitionList(kernel, travelSteering);

      ReplenishmentPolicyDefinitionList replenishmentPolicies = new ReplenishmentPolicyDefinitionList(directories, modelMonitor, kernel);
      ReplenishmentPolicyFactory.SetDefinitionList(kernel, replenishmentPolicies);

      // Only the experimentation list receives addIn. It appends addIn after the ones found on
      // disk.
      ExperimentationAddInList experimentationAddIns = new ExperimentationAddInList(directories, modelMonitor, kernel, addIn);
      ExperimentationRegistry.A(kernel, experimentationAddIns);

      GridDataProviderList gridDataProviders = new GridDataProviderList(directories, modelMonitor, kernel);
      GridDataStore.SetState(kernel, gridDataProviders);

      GridDataImporterList gridDataImporters = new GridDataImporterList(directories, modelMonitor, kernel);
      ImporterWrapper.SetImporterDefinitions(kernel, gridDataImporters);

      GridDataExporterList gridDataExporters = new GridDataExporterList(directories, modelMonitor, kernel);
      GridExporterHandle.SetExporterList(kernel, gridDataExporters);

      ModelHelperAddInList modelHelpers = new ModelHelperAddInList(directories, modelMonitor, kernel);
      ModelHelperAddInManager.SetStoreIn(kernel, modelHelpers);

      // This one is not loaded from the directories. A shared registry Instance is set on the
      // kernel instead.
      FileConnection.SetProvider(kernel, FileConnectorRegistry.Instance);
    }
  }
}
