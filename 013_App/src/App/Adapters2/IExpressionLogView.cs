/*
 * Defines what a host provides to an expression log view: the bound log list, a label update
 * command, filtering, column selection, adding, removing and moving expressions, and export
 * binding and export. The view raises ColumnNeedsSelected when a column has to be picked.
 */
using System;
using System.ComponentModel;
using App.Definitions;
using App.Elements;
using App.ListViews;
using Commands;
using Dorvetec.Subdermal;
using ValueProviders;

namespace App.Adapters2
{
    internal interface IExpressionLogView : ISelectionProvider
    {
        ProjectController AppUI { get; }
        IBindingList Log { get; }
        DorvetecCommand LabelUpdateCommand { get; }
        string EmptyListNotification { get; }
        void SetLogView(IFilterableRows control);
        void AddExpression();
        /// <summary>
        /// Paired with RemoveActiveExpression below, so a caller can read it before offering the
        /// removal.
        /// </summary>
        bool CanRemoveActiveExpression { get; }
        void RemoveActiveExpression();
        bool CanMoveActiveExpressionLeft { get; }
        bool CanMoveActiveExpressionRight { get; }
        void MoveActiveLogExpression(DorvetecCommand cmd);
        void FilterChanged();
        string GetFilterString();
        void ColumnSelected(string logColumn);
        event Action<string> ColumnNeedsSelected;
        bool IsPlanning { get; }
        ExportableLogBase ExportableLog { get; }
        void RemoveActiveExportBinding();
        void SetActiveExportBinding(NamedDataBinding binding);
        void ApplyBinding(ImporterBase binding);
        void Export();
    }
}
