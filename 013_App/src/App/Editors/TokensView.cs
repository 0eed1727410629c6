/*
 * Shows custom tokens in an upper list and the states of the focused token in a lower list, both
 * bound through the Model setter to an ObjectTokenView and its TokenStates. Focus and validation
 * events from each list go to the matching model: focusing a row decides whether its name may be
 * edited, and validating a new name asks the model to accept or reject it. Changes of focused row
 * are pushed back to the model as the current selection. Through IItemSelector, outside code can
 * select an item, step to the next one or start an in-place rename, routed to whichever list holds
 * that kind of item. Every handler reads _model, so Model is to be set before the lists raise
 * events.
 */
using System;
using System.ComponentModel;
using App.Dashboards;
using App.ListViews;
using App.Tokens;
using App.ViewStates;
using Dorvetec;

namespace App.Editors
{
    internal partial class TokensView : DevExpress.XtraEditors.XtraUserControl, IItemSelector<IItemDescriptor>
    {
        /// <summary>
        /// Set only through Model; the state list is driven by this model's TokenStates.
        /// </summary>
        private ObjectTokenView _model;

        public TokensView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only and hidden from designer serialization, so InitializeComponent never assigns
        /// it and the owner sets it at run time.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTokenView Model
        {
            set
            {
                _model = value;
                // Both lists read the same field names from their rows: Name as the text, Group
                // for grouping, IconIndex into the large and small image lists and StateIconIndex
                // into the flag images set in InitializeComponent.
                tokenListView.DataSource = _model.ListViewItems;
                tokenListView.PrimaryFieldName = "Name";
                tokenListView.GroupFieldName = "Group";
                tokenListView.IconIndexFieldName = "IconIndex";
                tokenListView.FlagIndexFieldName = "StateIconIndex";
                tokenListView.ExtraColumnFields = _model.AdditionalFieldNames;
                stateListView.DataSource = _model.TokenStates.ListViewItems;
                stateListView.PrimaryFieldName = "Name";
                stateListView.GroupFieldName = "Group";
                stateListView.IconIndexFieldName = "IconIndex";
                stateListView.FlagIndexFieldName = "StateIconIndex";
                stateListView.ExtraColumnFields = _model.TokenStates.AdditionalFieldNames;
                // The rename and remove menu items, bound to commands in InitializeComponent, run
                // through the dispatcher of this model's controller.
                subdermalLinker.CommandManager = _model.GetController().GetCommandDispatcher();
            }
        }

        private void OnTokenEditing(object sender, ValueEventArgs e)
        {
            // Runs when a token row gets focus; a row the model cannot rename gets a read-only
            // editor.
            e.IsReadOnly = !_model.CanRenameItem(e.Value as IItemDescriptor);
        }

        private void OnRenameToken(object sender, ValueEventArgs e)
        {
            // With no proposed name there is nothing to validate, so the edit is left as it is.
            if (e.Title == null)
            {
                return;
            }

            IItemDescriptor item = e.Value as IItemDescriptor;
            string error = null;
            // On a rejected name, the model's message goes into Text and the edit is marked
            // read-only, so the new name is not accepted.
            if (!_model.ValidateRename(item, e.Title, ref error))
            {
                e.Text = error;
                e.IsReadOnly = true;
            }
        }

        private void OnTokenStateEditing(object sender, ValueEventArgs e)
        {
            // Same as OnTokenEditing, but checked against the state model.
            e.IsReadOnly = !_model.TokenStates.CanRenameItem(e.Value as IItemDescriptor);
        }

        private void OnRenameTokenState(object sender, ValueEventArgs e)
        {
            if (e.Title == null)
            {
                return;
            }

            IItemDescriptor item = e.Value as IItemDescriptor;
            string error = null;
            if (!_model.TokenStates.ValidateRename(item, e.Title, ref error))
            {
                e.Text = error;
                e.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Token definitions are selected in the upper list and every other item in the state list;
        /// a null item selects nothing.
        /// </summary>
        public void SelectItem(IItemDescriptor item)
        {
            if (item != null)
            {
                if (item.Item is TokenDefinition)
                {
                    tokenListView.SelectObject(item);
                    return;
                }
                stateListView.SelectObject(item);
            }
        }

        /// <summary>
        /// Uses the same choice of list as SelectItem and returns the row after item in that list,
        /// or null for a null item or a row that is not an IItemDescriptor.
        /// </summary>
        public IItemDescriptor NextItemAfter(IItemDescriptor item)
        {
            if (item != null)
            {
                if (item.Item is TokenDefinition)
                {
                    return tokenListView.GetNextDataRow(item) as IItemDescriptor;
                }
                return stateListView.GetNextDataRow(item) as IItemDescriptor;
            }
            return null;
        }

        /// <summary>
        /// Starts the in-place edit in the token list when it holds focus, and otherwise in the
        /// state list.
        /// </summary>
        public void BeginRenameItemInPlace()
        {
            if (tokenListView.ContainsFocus)
            {
                tokenListView.ShowPrimaryEditor();
                return;
            }
            stateListView.ShowPrimaryEditor();
        }

        /// <summary>
        /// Passes the focused token to the model, or null when no data row has focus.
        /// </summary>
        private void OnTokenSelectionChanged(object sender, EventArgs e)
        {
            if (tokenListView.HasFocusedDataRow())
            {
                IItemDescriptor item = tokenListView.GetFocusedRow() as IItemDescriptor;
                _model.SelectItem(item);
                return;
            }
            _model.SelectItem(null);
        }

        /// <summary>
        /// Closing the editors of both lists ends any in-place rename before a command runs, and
        /// focusing the token list makes BeginRenameItemInPlace act on that list.
        /// </summary>
        private void OnOpeningTokenMenu(object sender, EventArgs e)
        {
            tokenListView.CloseEditor2();
            stateListView.CloseEditor2();
            tokenListView.Focus();
        }

        private void OnOpeningTokenStatesMenu(object sender, EventArgs e)
        {
            // Mirror of OnOpeningTokenMenu: the state list gets focus, so an in-place rename
            // started from this menu edits a state.
            stateListView.CloseEditor2();
            tokenListView.CloseEditor2();
            stateListView.Focus();
        }

        private void OnTokenStateSelectionChanged(object sender, EventArgs e)
        {
            if (stateListView.HasFocusedDataRow())
            {
                IItemDescriptor item = stateListView.GetFocusedRow() as IItemDescriptor;
                _model.TokenStates.SelectItem(item);
                return;
            }
            _model.TokenStates.SelectItem(null);
        }
    }
}
