/*
 * Data table with columns, rows, state columns and rows, targets, time-index settings, import and
 * export bindings, and methods that import or export it.
 */
using System;

namespace GalteZa
{
  public interface ITable
  {
    string Name { get; set; }
    ITableColumns Columns { get; }
    IRows Rows { get; }
    ITableStateColumns StateColumns { get; }
    ITableStateValueRows StateRows { get; }
    ITableTargets Targets { get; }

    /// <summary>
    /// Time indexing uses a start time plus an integer interval size counted in
    /// TimeIndexedIntervalUnits, with a process named for each interval.
    /// </summary>
    bool IsTimeIndexed { get; set; }
    DateTime TimeIndexedStartTime { get; set; }
    Int32 TimeIndexedIntervalSize { get; set; }
    TimeUnit TimeIndexedIntervalUnits { get; set; }
    string TimeIndexOnIntervalProcessName { get; set; }

    ITableImportBindings ImportBindings { get; }
    IDataExportBindings ExportBindings { get; }
    IDataImportResult Import();
    /// <summary>
    /// Export is split into interactive and plan variants, each returning its own
    /// IDataExportResult.
    /// </summary>
    IDataExportResult ExportForInteractive();
    IDataExportResult ExportForPlan();
  }
}
