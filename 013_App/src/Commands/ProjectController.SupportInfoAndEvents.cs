/*
 * Handles command state and execution for table editing: moving, adding and removing table states
 * and columns, removing and inserting rows, importing a CSV file into the selected table,
 * exporting a table to CSV, and choosing a table category. It also handles help and support
 * commands, which open documents and links, toggle a shared design-mode flag, and compose support
 * emails from license and version text. Query handlers start from a shared selection-based enable
 * state, and each later check runs only while the command is still enabled, so the first failing
 * condition decides the result. Execute handlers mostly forward to the grid view from
 * GetGridDataViewForType9 or to ActiveSelectionView. Events keep their delegates in backing fields
 * that are updated through a compare-exchange loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using App.Commands;
using App.Commands.Tables;
using App.Drawing;
using App.Elements;
using App.Experimentation;
using App.Inventory;
using App.Model;
using App.Tables;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using App.Support2;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        #region Command handlers

        #region Edit

        /// <summary>
        /// Enablement is a chain of guards: a selected table, a selected state, a table owned by
        /// the selection context, and a stopped active run. Because the null check on the table
        /// comes first, the later IsOwnedBy call is never reached with a null table. The last step
        /// asks the grid view whether the state can move in the requested direction.
        /// </summary>
        void QueryMoveTableState(CommandItem command)
        {
            SetCurrentItemEnabled(command);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable() != null);
            if (command.IsEnabled())
            {
                // The selection controller is cast to TableSelectionControllerBase. By the
                // language's rules, any other controller type throws InvalidCastException here.
                StateVariable2 selectedState = ((TableSelectionControllerBase)GetModelViewContainer().SelectionController).SelectedState;
                command.SetEnabled(selectedState != null);
            }
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable().IsOwnedBy(GetModelViewContainer().SelectionController.SelectionContext));
            // `ActiveRun?.IsRunning() == false` is true only when a run exists and is stopped.
            // With no run, the lifted comparison null == false yields false, so the command is
            // disabled.
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            if (command.IsEnabled())
            {
                // Every command other than MoveTableStateLeft is treated as a move to the right.
                if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableStateLeft)
                    command.SetEnabled(GetGridDataViewForType9().CanMoveStateLeft());
                else
                    command.SetEnabled(GetGridDataViewForType9().CanMoveStateRight());
            }
        }
        /// <summary>
        /// Does nothing when there is no grid view. The direction follows the same left-or-other
        /// rule as QueryMoveTableState.
        /// </summary>
        void ExecuteMoveTableState(CommandItem command)
        {
            if (GetGridDataViewForType9() != null)
            {
                if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableStateLeft)
                    GetGridDataViewForType9().MoveStateLeft();
                else
                    GetGridDataViewForType9().MoveStateRight();
            }
        }
        /// <summary>
        /// A selected property takes precedence over a selected state. Left and Leftmost share the
        /// can-move-left check, and every other command uses the can-move-right check. For example,
        /// MoveTableColumnRightmost with a selected state is enabled by CanMoveStateRight.
        /// </summary>
        void QueryMoveTableColumn(CommandItem command)
        {
            SetCurrentItemEnabled(command);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable() != null);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable().IsOwnedBy(GetModelViewContainer().SelectionController.SelectionContext));
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            if (command.IsEnabled())
            {
                if (GetModelViewContainer().SelectionController.SelectedProperty != null)
                {
                    if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeft || command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeftmost)
                        command.SetEnabled(GetGridDataViewForType9().CanMovePropertyLeft());
                    else
                        command.SetEnabled(GetGridDataViewForType9().CanMovePropertyRight());
                }
                else if (((TableSelectionControllerBase)GetModelViewContainer().SelectionController).SelectedState != null)
                {
                    if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeft || command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeftmost)
                        command.SetEnabled(GetGridDataViewForType9().CanMoveStateLeft());
                    else
                        command.SetEnabled(GetGridDataViewForType9().CanMoveStateRight());
                }
                else if (((TableSelectionControllerBase)GetModelViewContainer().SelectionController).GetSelectedItem() != null)
                {
                    command.SetEnabled(false);
                }
                else
                    command.SetEnabled(false);
            }
        }
        /// <summary>
        /// Uses the same precedence as QueryMoveTableColumn: the property first, then the state.
        /// Each of the four commands maps to exactly one move, and a command that matches none of
        /// them does nothing.
        /// </summary>
        void ExecuteMoveTableColumn(CommandItem command)
        {
            if (GetGridDataViewForType9() != null)
            {
                if (GetModelViewContainer().SelectionController.SelectedProperty != null)
                {
                    if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeft)
                        GetGridDataViewForType9().MovePropertyLeft();
                    else if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeftmost)
                        GetGridDataViewForType9().MovePropertyLeftmost();
                    else if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnRight)
                        GetGridDataViewForType9().MovePropertyRight();
                    else if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnRightmost)
                        GetGridDataViewForType9().MovePropertyRightmost();
                }
                else if (((TableSelectionControllerBase)GetModelViewContainer().SelectionController).SelectedState != null)
                {
                    if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeft)
                        GetGridDataViewForType9().MoveStateLeft();
                    else if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnLeftmost)
                        GetGridDataViewForType9().MoveStateLeftmost();
                    else if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnRight)
                        GetGridDataViewForType9().MoveStateRight();
                    else if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.MoveTableColumnRightmost)
                        GetGridDataViewForType9().MoveStateRightmost();
                }
            }
        }
        /// <summary>
        /// Starts from SetSelectionFlagState rather than SetCurrentItemEnabled. Availability is set
        /// from HasSelectedItems after the enable chain and does not depend on it, so the command
        /// can be available yet disabled.
        /// </summary>
        void QueryAddTableState(CommandItem command)
        {
            SetSelectionFlagState(command);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable() != null);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable().IsOwnedBy(GetModelViewContainer().SelectionController.SelectionContext));
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            if (command.IsEnabled())
            {
                // Only the foreign key variant is turned off when the table's scope context
                // reports IsDataDefined.
                if (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.AddTableForeignKeyState)
                {
                    if (GetModelViewContainer().SelectionController.GetSelectedTable().GetScopeContext().IsDataDefined())
                        command.SetEnabled(false);
                }
            }
            command.SetAvailable(HasSelectedItems());
        }
        /// <summary>
        /// Each command chooses the factory or creation request that is passed to AddState. Nothing
        /// happens when there is no grid view.
        /// </summary>
        void ExecuteAddTableState(CommandItem command)
        {
            if (GetGridDataViewForType9() != null)
            {
                switch (command.GetCommand())
                {
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableDiscreteState:
                        GetGridDataViewForType9().AddState(new DiscreteStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableIntegerState:
                        GetGridDataViewForType9().AddState(new IntegerStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableBooleanState:
                        GetGridDataViewForType9().AddState(new BooleanStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableDateTimeState:
                        GetGridDataViewForType9().AddState(new DateTimeStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableLevelState:
                        GetGridDataViewForType9().AddState(new LevelStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableLevelWithAccelerationState:
                        GetGridDataViewForType9().AddState(new LevelWithAccelerationStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableListState:
                        GetGridDataViewForType9().AddState(new ListStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableStringState:
                        GetGridDataViewForType9().AddState(new StringStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableForeignKeyState:
                        GetGridDataViewForType9().AddState(new DefaultCreationRequest());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableReferenceState:
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableElementReferenceState:
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableObjectReferenceState:
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableListReferenceState:
                        GetGridDataViewForType9().AddState(new ListReferenceStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableStockReservationReferenceState:
                        GetGridDataViewForType9().AddState(new StockReservationReferenceStateFactory());
                    break;
                    case Dorvetec.Subdermal.DorvetecCommand.AddTableStockQuantReferenceState:
                        // The request is built from the resolved stock quant definition and the
                        // active run's owner model. With no active run, the null-conditional call
                        // passes null as the owner model.
                        GetGridDataViewForType9().AddState(new ObjectCreationRequest(StockQuantDefinition.Resolve(GetServices()), ActiveRun?.GetOwnerModel()));
                    break;
                }
            }
        }
        /// <summary>
        /// The element definition comes from the command's current value. When that value is not an
        /// ElementDefinitionBase, the `as` cast passes null to ObjectCreationRequest.
        /// </summary>
        void ExecuteAddTableElementState(CommandItem command)
        {
            if (GetGridDataViewForType9() != null)
            {
                GetGridDataViewForType9().AddState(new ObjectCreationRequest(command.GetCurrentValue() as ElementDefinitionBase, ActiveRun?.GetOwnerModel()));
            }
        }
        /// <summary>
        /// Both this handler and the next one are keyed by AddTableReferenceState. This one builds
        /// the element type items, and GetAddTableReferenceState builds the object and link items.
        /// </summary>
        object QueryAddTableReferenceState(CommandItem command)
        {
            return BuildElementTypeItems(Dorvetec.Subdermal.DorvetecCommand.AddTableReferenceState);
        }
        object GetAddTableReferenceState(CommandItem command)
        {
            return BuildObjectAndLinkItems(Dorvetec.Subdermal.DorvetecCommand.AddTableReferenceState);
        }
        /// <summary>
        /// Requires a selected state as well as a selected table, ownership by the selection
        /// context, and a stopped run. QueryTableImportOptions and ExecuteTableImportOptions reuse
        /// it as their third step.
        /// </summary>
        void QueryTableColumnEditable(CommandItem command)
        {
            SetSelectionFlagState(command);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable() != null);
            if (command.IsEnabled()) command.SetEnabled(((TableSelectionControllerBase)GetModelViewContainer().SelectionController).SelectedState != null);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable().IsOwnedBy(GetModelViewContainer().SelectionController.SelectionContext));
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
        }
        /// <summary>
        /// Removes the grid view's selected state. Nothing happens when there is no grid view.
        /// </summary>
        void ExecuteRemoveTableState(CommandItem command)
        {
            if (GetGridDataViewForType9() != null)
            {
                GetGridDataViewForType9().RemoveSelectedState();
            }
        }
        /// <summary>
        /// Availability comes from IsSelectionEditable and is set apart from the enable chain.
        /// </summary>
        void QueryRemoveTableState(CommandItem command)
        {
            SetSelectionEditState(command);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable() != null);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable().IsOwnedBy(GetModelViewContainer().SelectionController.SelectionContext));
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            command.SetAvailable(IsSelectionEditable());
        }
        /// <summary>
        /// Unlike ExecuteRemoveTableState, this handler uses the grid view without a null check.
        /// </summary>
        void ExecuteTableRefresh(CommandItem command)
        {
            GetGridDataViewForType9().RefreshTable();
        }
        /// <summary>
        /// The grid view itself is cast to TableSelectionControllerBase to read its selected item.
        /// Ownership is checked through the model view container's selection controller instead.
        /// </summary>
        void QueryTableRefresh(CommandItem command)
        {
            SetSelectionEditState(command);
            if (command.IsEnabled()) command.SetEnabled(((TableSelectionControllerBase)GetGridDataViewForType9()).GetSelectedItem() != null);
            if (command.IsEnabled()) command.SetEnabled(GetModelViewContainer().SelectionController.GetSelectedTable().IsOwnedBy(GetModelViewContainer().SelectionController.SelectionContext));
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
        }
        /// <summary>
        /// Clears the grid view's table. ExecuteTableImportOptions reaches it as its last fallback.
        /// </summary>
        void ExecuteTableClear(CommandItem command)
        {
            GetGridDataViewForType9().ClearTable();
        }
        /// <summary>
        /// Enabled when any of four view kinds is active. With no active run, the command is
        /// disabled and the method returns before the run's thresholds are read.
        /// </summary>
        void QueryViewScrollPosition(CommandItem command)
        {
            if (ActiveRun == null)
            {
                command.SetEnabled(false);
                return;
            }
            command.SetEnabled(GetGridDataViewForType9() != null || GetViewForType42() != null || ActiveModelView3() != null || GetActiveTaskGanttView() != null);
            // The value is a pair of (high risk threshold, medium risk threshold) taken from the active run.
            // ApplyViewScrollPosition reads it back in the same order.
            command.SetCurrentValue(new Tuple<int, int>(ActiveRun.GetHighRiskThreshold(), ActiveRun.GetMediumRiskThreshold()));
            command.SetAvailable(IsSelectionEditable());
        }
        void ApplyViewScrollPosition(CommandItem command)
        {
            // A current value of any other type leaves the run unchanged.
            if (command.GetCurrentValue() is Tuple<int, int>)
            {
                var position = (Tuple<int, int>)command.GetCurrentValue();
                var run = ActiveRun;
                // Only values that changed are written back to the run. For example, (10, 5)
                // applied to a run whose high risk threshold is already 10 sets only the medium risk threshold to 5.
                if (run.GetHighRiskThreshold() != position.Item1)
                    run.SetHighRiskThreshold(position.Item1);
                if (run.GetMediumRiskThreshold() != position.Item2)
                    run.SetMediumRiskThreshold(position.Item2);
            }
        }
        /// <summary>
        /// Tries four query handlers in order. Each later one runs only if the earlier ones left
        /// the command disabled, so the final state comes from the first that enables it or, if
        /// none does, from QueryTableRefresh.
        /// </summary>
        void QueryTableImportOptions(CommandItem command)
        {
            QueryTableImportEnabled(command);
            if (!command.IsEnabled()) SetTableMoveEnabled(command);
            if (!command.IsEnabled()) QueryTableColumnEditable(command);
            if (!command.IsEnabled()) QueryTableRefresh(command);
        }
        /// <summary>
        /// Repeats the cascade of QueryTableImportOptions and runs the handler paired with the
        /// first query that enables the command: ExecuteImportTable, ExecuteTableMove,
        /// ExecuteRemoveTableState, then ExecuteTableClear. The order of the queries therefore
        /// decides which single action runs. If none enables the command, nothing runs.
        /// </summary>
        void ExecuteTableImportOptions(CommandItem command)
        {
            QueryTableImportEnabled(command);
            if (command.IsEnabled()) { ExecuteImportTable(command); return; }
            SetTableMoveEnabled(command);
            if (command.IsEnabled()) { ExecuteTableMove(command); return; }
            QueryTableColumnEditable(command);
            if (command.IsEnabled()) { ExecuteRemoveTableState(command); return; }
            QueryTableRefresh(command);
            if (command.IsEnabled()) { ExecuteTableClear(command); return; }
        }
        /// <summary>
        /// The selected table must be removable through CanRemoveTable, owned by the selection
        /// context and in a data-defined scope, with editing allowed. It must also pass the import
        /// rule: no import binding, a manual import mode, the UpdateAppend import type, or
        /// automatic bound importing switched off. Example: a bound table with a non-manual mode
        /// and a non-UpdateAppend type stays disabled while automatic bound importing is on.
        /// </summary>
        void QueryTableImportEnabled(CommandItem command)
        {
            SetSelectionActionsEnabled(command);
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            if (command.IsEnabled())
            {
                var selection = ActiveSelectionView;
                var item = command;
                item.SetEnabled(selection.GetSelectedTable() != null && selection.CanRemoveTable(selection.GetSelectedTable()) && selection.GetSelectedTable().IsOwnedBy(selection.SelectionContext) &&
                    (!selection.GetSelectedTable().HasImportBinding() || selection.GetSelectedTable().ImportMode == Table2.TableImportMode.Manual || selection.GetSelectedTable().ImportType == Table2.TableImportType.UpdateAppend
                        || ActiveRun?.GetOwnerModel().GetOptions().EnableAutomaticBoundTableImporting == false) &&
                    selection.GetSelectedTable().GetScopeContext().IsDataDefined() &&
                    GetEngine().IsEditingAllowed());
            }
        }
        /// <summary>
        /// Removes the selected rows of ActiveSelectionView's selected table. It is paired with
        /// QueryTableImportEnabled, which checks CanRemoveTable.
        /// </summary>
        void ExecuteImportTable(CommandItem command)
        {
            ActiveSelectionView.RemoveSelectedRows(ActiveSelectionView.GetSelectedTable());
        }
        /// <summary>
        /// Applies the same rules as QueryTableImportEnabled, except that CanInsertRow takes the
        /// place of CanRemoveTable.
        /// </summary>
        void QueryImportTableEnabled(CommandItem command)
        {
            SetSelectionActionsEnabled(command);
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            if (command.IsEnabled())
            {
                var selection = ActiveSelectionView;
                var item = command;
                item.SetEnabled(selection.GetSelectedTable() != null && selection.CanInsertRow(selection.GetSelectedTable()) && selection.GetSelectedTable().IsOwnedBy(selection.SelectionContext) &&
                    (!selection.GetSelectedTable().HasImportBinding() || selection.GetSelectedTable().ImportMode == Table2.TableImportMode.Manual || selection.GetSelectedTable().ImportType == Table2.TableImportType.UpdateAppend
                        || ActiveRun?.GetOwnerModel().GetOptions().EnableAutomaticBoundTableImporting == false) &&
                    selection.GetSelectedTable().GetScopeContext().IsDataDefined() &&
                    GetEngine().IsEditingAllowed());
            }
        }
        /// <summary>
        /// Inserts a row into ActiveSelectionView's selected table.
        /// </summary>
        void ExecuteRefreshTable(CommandItem command)
        {
            ActiveSelectionView.InsertRow(ActiveSelectionView.GetSelectedTable());
        }
        /// <summary>
        /// Stricter than the import checks: any import binding disables the command, whatever the
        /// import mode, type or options.
        /// </summary>
        void QueryTableExportAllowed(CommandItem command)
        {
            SetSelectionActionsEnabled(command);
            if (command.IsEnabled()) command.SetEnabled(ActiveRun?.IsRunning() == false);
            if (command.IsEnabled())
            {
                var selection = ActiveSelectionView;
                command.SetEnabled(
                    selection.GetSelectedTable() != null && selection.GetSelectedTable().IsOwnedBy(selection.SelectionContext) &&
                    !selection.GetSelectedTable().HasImportBinding() &&
                    selection.GetSelectedTable().GetScopeContext().IsDataDefined());
            }
        }
        /// <summary>
        /// Reads a CSV file chosen through the host into the selected table. The reader is created
        /// without headers, so the first record is read as plain data and used to map header names
        /// to table columns. Each later record adds one row, and only mapped fields are written as
        /// new cell values. Any exception is reported to the user through NotifyError.
        /// </summary>
        void ImportCsvFile(CommandItem command)
        {
            if (host != null)
            {
                var filename = host.GetOpenFileName(FileDialogMode.Option5, FileFilterKind.Option0);
                if (!string.IsNullOrEmpty(filename))
                {
                    try
                    {
                        using (var stream = host.CreateReadStream(filename))
                        using (var streamReader = new StreamReader(stream))
                        using (var csv = new LumenWorks.Framework.IO.Csv.CsvReader(streamReader, false))
                        {
                            // Malformed lines are skipped, missing fields are read as empty, and
                            // empty lines are ignored.
                            csv.DefaultParseErrorAction = LumenWorks.Framework.IO.Csv.ParseErrorAction.AdvanceToNextLine;
                            csv.MissingFieldAction = LumenWorks.Framework.IO.Csv.MissingFieldAction.ReplaceByEmpty;
                            csv.SkipEmptyLines = true;

                            var table = GetModelViewContainer().SelectionController.GetSelectedTable();
                            var fieldCount = csv.FieldCount;
                            // One slot per CSV field, with -1 marking a field that has no matching
                            // table column.
                            var colMap = new int[fieldCount];
                            for (var i = 0; i < fieldCount; i++)
                                colMap[i] = -1;

                            bool foundCorrespondingCol = false;
                            if (csv.ReadNextRecord())
                            {
                                for (var i = 0; i < fieldCount; i++)
                                {
                                    var headerName = csv[i];
                                    // Each header name is looked up in the table's scope context.
                                    // A match stores that column's ColumnIndex for the field.
                                    var tcol = table.GetScopeContext().G(headerName);
                                    if (tcol != null)
                                    {
                                        colMap[i] = tcol.ColumnIndex;
                                        foundCorrespondingCol = true;
                                    }
                                }
                            }

                            // When no header name matches a column, the user is told there is
                            // nothing to import and the method returns. The using blocks still
                            // dispose the reader and the stream.
                            if (!foundCorrespondingCol)
                            {
                                host.NotifyInformation(LocalizedStrings.NothingToImportIntoTable(), false);
                                return;
                            }

                            var tableRows = table.GetNameStore().GetRows();
                            // CancelNew is called for the last index only when rows exist, so an
                            // index of -1 is never passed on an empty list.
                            if (tableRows.Count > 0)
                                tableRows.CancelNew(tableRows.Count - 1);

                            while (csv.ReadNextRecord())
                            {
                                // Example: with the header "Name,Other,Qty", where Name is column
                                // 0 and Qty is column 2, colMap is [0, -1, 2]. The middle field of
                                // every record is then dropped.
                                var tableRow = table.GetNameStore().GetRows().AddNew();
                                for (var i = 0; i < fieldCount; i++)
                                {
                                    var colIndex = colMap[i];
                                    if (colIndex != -1)
                                        tableRow[colIndex].NewCellValue = csv[i];
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        host.NotifyError(ex.Message, false);
                    }
                }
            }
        }
        /// <summary>
        /// Needs the selection-action state plus a selected table in ActiveSelectionView.
        /// </summary>
        void QueryHasActiveTable(CommandItem command)
        {
            SetSelectionActionsEnabled(command);
            if (command.IsEnabled()) command.SetEnabled(ActiveSelectionView.GetSelectedTable() != null);
        }
        /// <summary>
        /// Suggests the table name with a .csv extension and writes the file using the document's
        /// list separator as the delimiter. Returns early when there is no selection view or no
        /// host, and reports write errors through NotifyError.
        /// </summary>
        void ExportTableToCsv(CommandItem command)
        {
            if (ActiveSelectionView == null) return;

            if (host != null)
            {
                var table = ActiveSelectionView.GetSelectedTable();
                var suggestedFilename = table.Name + ".csv";
                var saveFilename = host.GetSaveFileName(FileDialogMode.Option5, suggestedFilename, FileFilterKind.Option0);
                if (!string.IsNullOrEmpty(saveFilename))
                {
                    try
                    {
                        char delimiter = GetProjectContext().GetDocument().GetListSeparator();

                        using (var writer = File.CreateText(saveFilename))
                        {
                            // The last argument is true when the selection view shows computed
                            // values.
                            table.WriteCsv(writer, delimiter, ActiveSelectionView.TableViewType == Table2.ValueSource.Computed);
                            writer.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        host.NotifyError(ex.Message, false);
                    }
                }
            }
        }
        /// <summary>
        /// Visible only when the selection view has categories, and a hidden command is also
        /// disabled. The caption shows the selected category, or the show-all text when no category
        /// is selected or the command is disabled.
        /// </summary>
        void QueryNoteText(CommandItem command)
        {
            SetSelectionActionsEnabled(command);
            var selection = ActiveSelectionView;
            command.SetVisible(selection?.HasCategories() ?? false);
            if (!command.IsVisible())
            {
                command.SetEnabled(false);
                return;
            }
            if (command.IsEnabled())
            {
                string category = selection.SelectedCategory;
                if (category != null)
                {
                    // An empty category is shown as the unassigned text so the caption never holds an
                    // empty name. A null category falls through and is shown as the show-all text.
                    if (category.Length > 0)
                        command.SetCurrentValue(category);
                    else
                        command.SetCurrentValue(LocalizedStrings.SelectTableCategoryShowUnassigned);
                    command.SetCaption(string.Format(LocalizedStrings.SelectedTableCategoryCaption, command.GetCurrentValue()));
                    return;
                }
            }
            command.SetCurrentValue(LocalizedStrings.SelectTableCategoryShowAll);
            command.SetCaption(string.Format(LocalizedStrings.SelectedTableCategoryCaption, command.GetCurrentValue()));
        }
        /// <summary>
        /// Returns without a change when there is no view, the view has no categories, or the
        /// current value is not a string.
        /// </summary>
        void SetNoteText(CommandItem command)
        {
            if (ActiveSelectionView == null) return;
            if (!ActiveSelectionView.HasCategories()) return;
            var value = command.GetCurrentValue() as string;
            if (value == null) return;
            // The two display sentinels are mapped back to real values: the show-all text becomes
            // null and the unassigned text becomes the empty string. Any other text is used as the
            // category name as it stands.
            if (value == LocalizedStrings.SelectTableCategoryShowAll)
                value = null;
            else if (value == LocalizedStrings.SelectTableCategoryShowUnassigned)
                value = string.Empty;
            ActiveSelectionView.SelectedCategory = value;
        }
        /// <summary>
        /// Builds the category menu: show-all first, checked when no category is selected, then the
        /// unassigned entry if an empty category exists, then the remaining names in order. Each
        /// entry is checked when it equals the selection. Example: the categories {"B", "", "A"}
        /// with "A" selected give show-all, unassigned, A (checked), B.
        /// </summary>
        object GetNoteOptions(CommandItem command)
        {
            if (ActiveSelectionView == null) return null;
            string selected = ActiveSelectionView.SelectedCategory;
            var items = new List<IMenuItem> { CreateTableCategoryItem(LocalizedStrings.SelectTableCategoryShowAll, selected == null) };
            // The empty string sorts before every non-empty string, so after ordering, an empty
            // category can only sit at index 0. It is moved to its own unassigned entry so it
            // does not appear twice.
            List<string> categories = ActiveSelectionView.GetCategories().OrderBy(category => category).ToList();
            if (categories.Count > 0 && categories[0] == string.Empty)
            {
                items.Add(CreateTableCategoryItem(LocalizedStrings.SelectTableCategoryShowUnassigned, selected == string.Empty));
                categories.RemoveAt(0);
            }
            foreach (string category in categories)
            {
                items.Add(CreateTableCategoryItem(category, category == selected));
            }
            return items;
        }
        /// <summary>
        /// The category text is passed twice, together with the SelectThisTableCategory command and
        /// the checked flag.
        /// </summary>
        static IMenuItem CreateTableCategoryItem(string category, bool isChecked)
        {
            return new CommandMenuItem(category, Dorvetec.Subdermal.DorvetecCommand.SelectThisTableCategory, category, isChecked);
        }
        /// <summary>
        /// Delegates to SetNoteText, so both commands use the same mapping of the show-all and
        /// unassigned texts.
        /// </summary>
        void SetNoteValue(CommandItem command)
        {
            SetNoteText(command);
        }

        #endregion

        #region Help

        /// <summary>
        /// A restricted engine or missing documentation access hides, disables and removes the
        /// command. SupportExamples and SupportSimBits are only disabled when their folder is
        /// missing. Because a null host window makes `== false` false, a missing window does not
        /// disable them.
        /// </summary>
        void QueryResourceFoldersAvailable(CommandItem command)
        {
            if (GetEngine().IsRestricted() || !GetEngine().HasDocumentationAccess())
            {
                command.SetAvailable(false);
                command.SetVisible(false);
                command.SetEnabled(false);
                return;
            }
            if ((command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.SupportExamples && GetHostWindow()?.FolderExists(FileFilterKind.Option4) == false) ||
                (command.GetCommand() == Dorvetec.Subdermal.DorvetecCommand.SupportSimBits && GetHostWindow()?.FolderExists(FileFilterKind.Option9) == false))
            {
                command.SetEnabled(false);
                return;
            }
            command.SetAvailable(true);
            command.SetVisible(true);
            command.SetEnabled(true);
        }
        /// <summary>
        /// The current value reflects isDesignMode only when the resource check left the command
        /// enabled.
        /// </summary>
        void QueryToggleState(CommandItem command)
        {
            QueryResourceFoldersAvailable(command);
            if (command.IsEnabled()) command.SetCurrentValue(isDesignMode);
        }
        /// <summary>
        /// Clears the flag without calling ApplyDesignMode, unlike ToggleExpandedState.
        /// </summary>
        internal void ResetToggleState()
        {
            isDesignMode = false;
        }
        /// <summary>
        /// Flips the shared isDesignMode flag and applies it at once.
        /// </summary>
        void ToggleExpandedState(CommandItem command)
        {
            isDesignMode = !isDesignMode;
            ApplyDesignMode();
        }

        #region Help Online Files

        /// <summary>
        /// Each of these handlers passes one fixed address or document name to the host window.
        /// </summary>
        void OpenPublicationsLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/publications/");
        }
        void ShowPlanningDocument(CommandItem command)
        {
            GetHostWindow().ShowDocument("PlanningAndSchedulingWithDorvetec.pdf");
        }
        void ShowProcessImprovementDocument(CommandItem command)
        {
            GetHostWindow().ShowDocument("ProcessImprovementPrinciples.pdf");
        }
        void OpenDeliveryPromiseLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/deliver/DeliveronYourPromise.pdf");
        }
        void OpenReferenceGuideLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://cdn.vendor.example/software/" + Uri.EscapeDataString("Dorvetec Reference Guide.pdf"));
        }
        void ShowApiReference(CommandItem command)
        {
            GetHostWindow().ShowDocument("Dorvetec API Reference Guide.chm");
        }
        void OpenPublicationsPage(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/publications");
        }
        void ShowReleaseNotes(CommandItem command)
        {
            GetHostWindow().ShowDocument("Dorvetec Release Notes.pdf");
        }
        void ShowCompatibilityNotes(CommandItem command)
        {
            GetHostWindow().ShowDocument("Dorvetec Compatibility Notes.pdf");
        }

        #endregion

        #region Help Websites

        void OpenBeginningDorvetecLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/Beginning");
        }
        void OpenUniversityLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/university/");
        }
        void OpenWebinarsLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/webinars/");
        }
        void OpenYouTubeLink(CommandItem command)
        {
            // The address is extended by BuildTrackedUrl with license query values and an anchor.
            GetHostWindow().OpenLink(BuildTrackedUrl("https://www.youtube.com/VendorChannel", "YouTube"));
        }
        void OpenLearnToUseLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/about/learn-how-to-use-the-software.php");
        }
        void OpenAcademicsLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example/academics");
        }

        /// <summary>
        /// T is the license state's integer value. M gives the days until maintenance expiration,
        /// and L the days until license expiration, which is added only for non-roamed licenses.
        /// Example: state value 3, a MaxValue maintenance date and a roamed license give the query
        /// "T=3", so the result is the URL followed by "?T=3#" and the anchor.
        /// </summary>
        private string BuildTrackedUrl(string url, string anchor)
        {
            string query = string.Format("T={0}", (int)GetEngine().GetLicenseState());
            query += BuildDateQuery("M", GetEngine().GetMaintenanceExpiration());
            if (!GetEngine().GetLicense().IsRoamedLicense)
                query += BuildDateQuery("L", GetEngine().GetLicenseExpiration());
            return string.Format("{0}?{1}#{2}", url, query, anchor);
        }
        private string BuildDateQuery(string key, DateTime date)
        {
            // MinValue and MaxValue serve as no-date sentinels and add no parameter.
            if (date == DateTime.MinValue || date == DateTime.MaxValue)
                return string.Empty;

            // Otherwise the key and the result of DaysUntil(date) are inserted into the fixed
            // format.
            return string.Format("&amp;{0}={1}", key, DaysUntil(date));
        }

        #endregion

        void OpenHelpContents(CommandItem command)
        {
            GetHostWindow().ShowHelp();
        }
        void OpenAccountLink(CommandItem command)
        {
            GetHostWindow().OpenLink("https://myaccount.vendor.example");
        }
        /// <summary>
        /// Available, visible and enabled together unless the license state is TimedOut or Paused.
        /// </summary>
        void QueryNotTrialLicense(CommandItem command)
        {
            bool licensed = GetEngine().GetLicenseState() != ProcessState.TimedOut &&
                GetEngine().GetLicenseState() != ProcessState.Paused;

            command.SetAvailable(licensed);
            command.SetVisible(licensed);
            command.SetEnabled(licensed);
        }
        void QueryLicenseValid(CommandItem command)
        {
            command.SetEnabled(GetEngine().IsLicenseValid());
        }
        /// <summary>
        /// The email body starts with the lines from BuildSupportInfo, followed by prompts for the
        /// user to fill in.
        /// </summary>
        void SendSupportEmail(CommandItem command)
        {
            string subject = "Dorvetec Issue: (your issue here)";
            string comment = BuildSupportInfo() + Environment.NewLine +
                "My question is:" + Environment.NewLine +
                Environment.NewLine +
                "These are the actions I have taken so far to investigate:" + Environment.NewLine;

            GetHostWindow().SendEmailTo("support@vendor.example", subject, comment, null, false);
        }
        /// <summary>
        /// Enabled only when a document exists and reports IsSaved.
        /// </summary>
        void QueryCanSendProjectFiles(CommandItem command)
        {
            command.SetEnabled(GetProjectContext().GetDocument() != null && GetProjectContext().GetDocument().IsSaved());
        }
        void SendProjectSupportEmail(CommandItem command)
        {
            // Returns under the same condition that disables QueryCanSendProjectFiles.
            if (GetProjectContext().GetDocument() == null || !GetProjectContext().GetDocument().IsSaved())
                return;

            Path.GetFileNameWithoutExtension(GetProjectContext().GetDocument().FilePath);
            string subject = "Dorvetec Files for Issue: (your issue here)";
            string comment = BuildSupportInfo() + Environment.NewLine + "(Please tell us why you are sending your project to us)" +
                Environment.NewLine + Environment.NewLine + "What are the actions you have taken so far to investigate?" + Environment.NewLine;

            string packageFile = null;
            try
            {
                // The project is saved into a temporary file from the host. The email with the
                // attachment is sent only when SaveProject returns true.
                packageFile = host.GetTemporaryFileName(FileDialogMode.Option0);

                // Create the empty file so that there is a valid file even if packaging produces nothing.
                File.Create(packageFile).Close();

                if (SaveProject(packageFile, false, true, null, true, true, true))
                {
                    host.SendEmailTo("support@vendor.example", subject, comment, packageFile, true);
                }
                // The temporary file is removed whether or not the save succeeded.
                host.RemoveTemporaryFile(packageFile);
            }
            catch (Exception ex)
            {
                // Failures are written only to the trace and are not shown to the user.
                Trace.TraceError("Exception sending support email. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Four lines: licensee, license kind, version, and the maintenance text prefixed with
        /// "Maintenance ".
        /// </summary>
        private string BuildSupportInfo()
        {
            return GetLicenseeLine() + Environment.NewLine +
                GetLicenseKindLine() + Environment.NewLine +
                GetVersionLine() + Environment.NewLine +
                "Maintenance " + GetMaintenanceLine() + Environment.NewLine;
        }
        void SendSalesInquiry(CommandItem command)
        {
            string subject = "Inquiry about Dorvetec";
            string comment = "(Please type your question here)" + Environment.NewLine;
            GetHostWindow().SendEmailTo("sales@vendor.example", subject, comment, null, false);
        }
        void OpenDorvetecWebsite(CommandItem command)
        {
            GetHostWindow().OpenLink("https://www.vendor.example");
        }

        #region LICENSEE.INFORMATION

        void QueryVersionInfo(CommandItem command)
        {
            command.SetCurrentValue(GetVersionLine());
        }
        void QueryLicenseTypeInfo(CommandItem command)
        {
            command.SetCurrentValue(GetLicenseKindLine());
        }
        void QueryMaintenanceInfo(CommandItem command)
        {
            command.SetCurrentValue(GetMaintenanceLine());
        }
        /// <summary>
        /// Visible only for a non-blank searchText while neither the active run nor the active
        /// experiment is running. The current value is a three-element array: null, searchText and
        /// displayDefaults.
        /// </summary>
        void QueryLicenseInfoText(CommandItem command)
        {
            bool visible = !string.IsNullOrWhiteSpace(searchText);
            if (ActiveRun != null && ActiveRun.IsRunning())
                visible = false;
            else if (GetActiveExperiment() != null && GetActiveExperiment().IsRunning())
                visible = false;
            command.SetVisible(visible);
            command.SetCurrentValue(new object[] { null, searchText, displayDefaults });
        }

        /// <summary>
        /// Falls back from the licensee name to the user name and then to a placeholder. A
        /// whitespace-only name counts as missing.
        /// </summary>
        private string GetLicenseeLine()
        {
            string licensee = GetEngine().GetLicenseeName();
            if (string.IsNullOrWhiteSpace(licensee))
                licensee = GetEngine().GetUserName();
            if (string.IsNullOrWhiteSpace(licensee))
                licensee = "[unknown user]";
            return string.Format("Licensee: {0}", licensee);
        }
        /// <summary>
        /// Passes the four version parts, the full version string and the process bitness ("64" or
        /// "32") to the localized format, then appends a fixed suffix.
        /// </summary>
        public string GetVersionLine()
        {
            Version version = GetType().Assembly.GetName().Version;
            string format = LocalizedStrings.SupportProductVersionFormatString();
            return string.Format(format, version.Major, version.Minor, version.Build, version.Revision, version.ToString(),
                Environment.Is64BitProcess ? "64" : "32") + " (.NET Core)";
        }
        public string GetShortVersion()
        {
            return GetType().Assembly.GetName().Version.ToString(3);
        }
        public string GetLicenseKindLine()
        {
            return string.Format(LocalizedStrings.SupportLicenseTypeFormatString, GetEngine().GetLicenseTypeName(GetEngine().GetLicenseState()));
        }
        /// <summary>
        /// Example: the user name "A " and the licensee " B" trim and join to "A, B". With only a
        /// licensee the name is "B", and with neither it is "&lt;Unknown&gt;". TimedOut returns the
        /// bare name, and any other non-default state wraps it in the licensed title text.
        /// </summary>
        public string GetLicenseeSummary()
        {
            string summary = null;
            // Returns null when the license state is the default one (no licence).
            if (GetEngine().GetLicenseState() != default(ProcessState))
            {
                string userName = null;
                if (GetEngine().GetUserName() != null)
                    userName = GetEngine().GetUserName().Trim();
                string licenseeName = null;
                if (GetEngine().GetLicenseeName() != null)
                    licenseeName = GetEngine().GetLicenseeName().Trim();
                string name = userName;
                if (string.IsNullOrEmpty(name))
                    name = licenseeName;
                else if (!string.IsNullOrEmpty(licenseeName))
                    name = name + ", " + licenseeName;
                if (string.IsNullOrEmpty(name))
                    name = "<Unknown>";
                summary = name;
                if (GetEngine().GetLicenseState() != ProcessState.TimedOut)
                    summary = string.Format(LocalizedStrings.LicensedTitleText(), name);
            }
            return summary;
        }
        /// <summary>
        /// After the state checks, a MinValue date reads as expired and MaxValue as having no
        /// expiration. Any other date is shown in the current culture's short date form.
        /// </summary>
        public string GetMaintenanceLine()
        {
            // The default state (no licence) and Invalid report unlicensed before any date is read.
            if (GetEngine().GetLicenseState() == default(ProcessState) || GetEngine().GetLicenseState() == ProcessState.Invalid)
                return LocalizedStrings.SupportMaintenanceExpirationUnlicensed;
            DateTime expiration = GetEngine().GetMaintenanceExpiration();
            if (expiration == DateTime.MinValue)
                return LocalizedStrings.SupportMaintenanceExpirationExpired;
            if (expiration == DateTime.MaxValue)
                return LocalizedStrings.SupportMaintenanceExpirationNone;
            return string.Format(LocalizedStrings.SupportMaintenanceExpirationFormatString, expiration.ToShortDateString());
        }

        #endregion

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Custom accessors send subscription changes through UpdateHandler instead of
        /// compiler-generated event storage. BeforeProjectSwitch is the backing field.
        /// </summary>
        public event Action<FreeSpaceSteeringModel> ProjectSwitching
        {
            add { UpdateHandler(ref BeforeProjectSwitch, value, true); }
            remove { UpdateHandler(ref BeforeProjectSwitch, value, false); }
        }
        /// <summary>
        /// Stored in ProjectSwitched, the field AddModelChanged also reaches through this event.
        /// </summary>
        public event Action<FreeSpaceSteeringModel> ProjectSwitchCompleted
        {
            add { UpdateHandler(ref ProjectSwitched, value, true); }
            remove { UpdateHandler(ref ProjectSwitched, value, false); }
        }
        /// <summary>Raised with a project made new, and with the project a file is opened into before the file is read.</summary>
        public event Action<FreeSpaceSteeringModel> ProjectReading
        {
            add { UpdateHandler(ref BeforeProjectRead, value, true); }
            remove { UpdateHandler(ref BeforeProjectRead, value, false); }
        }

        // The same subscriptions under the names callers use.
        public void AddModelChanging(Action<FreeSpaceSteeringModel> handler) => ProjectSwitching += handler;

        public void AddModelChanged(Action<FreeSpaceSteeringModel> handler) => ProjectSwitchCompleted += handler;
        /// <summary>
        /// Stored in onElementSelected through UpdateHandler.
        /// </summary>
        public event Action<ExperimentRunner> ElementSelected
        {
            add { UpdateHandler(ref onElementSelected, value, true); }
            remove { UpdateHandler(ref onElementSelected, value, false); }
        }
        /// <summary>
        /// Stored in experimentChanged through UpdateHandler.
        /// </summary>
        public event Action<Experiment2> ExperimentChanged
        {
            add { UpdateHandler(ref experimentChanged, value, true); }
            remove { UpdateHandler(ref experimentChanged, value, false); }
        }

        /// <summary>
        /// Lock-free update: reads the field, builds the combined or reduced delegate, and
        /// publishes it only if the field still holds the value that was read. Otherwise it retries
        /// with the newer value, so concurrent add and remove calls do not overwrite each other.
        /// Removing the last handler leaves null, and removing an absent handler leaves the list
        /// unchanged.
        /// </summary>
        private static void UpdateHandler<T>(ref T handlers, T handler, bool add) where T : Delegate
        {
            T current = handlers;
            T previous;
            do
            {
                previous = current;
                var updated = (T)(add ? Delegate.Combine(previous, handler) : Delegate.Remove(previous, handler));
                current = Interlocked.CompareExchange(ref handlers, updated, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        #endregion
    }
}
