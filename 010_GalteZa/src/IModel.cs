/*
 * Root of one model: a settable name plus read-only accessors for definitions, properties,
 * facility, elements, data tables, schedules, experiments, errors, run setup, plan and import and
 * export data connectors.
 */
using System;

namespace GalteZa
{
  public interface IModel
  {
    string Name { get; set; }
    IPropertyDefinitions PropertyDefinitions { get; }
    IProperties Properties { get; }
    IStateDefinitions StateDefinitions { get; }
    IEventDefinitions EventDefinitions { get; }
    IFacility Facility { get; }
    IElementObjects Elements { get; }
    INamedLists NamedLists { get; }
    ITables Tables { get; }
    IFunctionTables FunctionTables { get; }
    IRateTables RateTables { get; }
    IChangeoverMatrices ChangeoverMatrices { get; }
    INeuralNetworkModels NeuralNetworkModels { get; }
    IDayPatterns DayPatterns { get; }
    IWorkSchedules WorkSchedules { get; }
    IExternalNodes ExternalNodes { get; }
    IExperiments Experiments { get; }
    IErrors Errors { get; }
    IRunSetup RunSetup { get; }
    /// <summary>
    /// The only method on the interface; it takes a delegate typed to IModel instead of returning a
    /// collection like the members around it.
    /// </summary>
    void BulkUpdate(Action<IModel> action);
    IPlan Plan { get; }
    IImportDataConnectors ImportDataConnectors { get; }
    IExportDataConnectors ExportDataConnectors { get; }
  }
}
