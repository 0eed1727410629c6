/*
 * List view over one path decorator's repeat parts that also keeps a placement editor for the
 * selected part. When the selection changes, the previous editor's project is detached. A new
 * DecoratorPlacementRule is then built on the selected part's context and given a host if a
 * provider was set beforehand. A DrawingUI property change is raised so bound UI can fetch the
 * editor through DecoratorContent. The add and remove commands work on the same repeat part
 * collection the list shows.
 */
using AgentModel;
using AgentPopulations;
using App.Commands;
using Commands;
using Displays;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.ResourceLogs
{
    partial class DrawingDecoratorsView : ListViewBase<PathDecorator.RepeatPart>, INotifyPropertyChanged
    {
        private PathDecorator owner;
        private PathDecorator.RepeatPartList collection;
        private IHostProvider hostProvider;
        /// <summary>
        /// Null while no part is selected; replaced on every real selection change.
        /// </summary>
        private DecoratorPlacementRule decoratorGrid;

        public DrawingDecoratorsView(ProjectController manager, PathDecorator decorator) : base(manager)
        {
            owner = decorator;
            collection = owner.GetRepeatParts();
        }

        protected override IBindingList ListViewItemsCore
        {
            get { return collection; }
        }

        public override List<string> AdditionalFieldNames
        {
            // A new list on each read; it names the extra field shown alongside each repeat part.
            get { return new List<string> { "Description" }; }
        }

        /// <summary>
        /// Attaches a host provider for placing shapes within the path decorator view
        /// </summary>
        public void SetDrawingHostProvider(IHostProvider provider)
        {
            // Only editors created after this call receive a host; the current editor keeps what
            // it had.
            hostProvider = provider;
        }

        protected override string XmlViewStateElementName { get { return "PathDecorators"; } }

        public override void SelectItem(PathDecorator.RepeatPart item)
        {
            PathDecorator.RepeatPart oldItem = GetSelectedItem();
            base.SelectItem(item);

            // Reselecting the same part keeps the existing editor and raises no change
            // notification.
            if (!ReferenceEquals(item, oldItem))
            {
                if (decoratorGrid != null)
                {
                    // The outgoing editor's references and selection handler are cleared before
                    // the field is overwritten, because nothing here holds that editor afterwards.
                    decoratorGrid.GetProject().ClearReferences();
                    decoratorGrid.GetProject().SetSelectionHandler(null);
                }

                if (item == null)
                    decoratorGrid = null;
                else
                {
                    // The editor gets this view as parent so its placement checks can reach the
                    // owning decorator.
                    decoratorGrid = new DecoratorPlacementRule(item.GetContext(), this);
                    ((ChangeKind)item.GetContext()).ResetTranslate(Controller.GetOptionsLink());
                    if (hostProvider != null)
                        decoratorGrid.GetProject().Host = hostProvider.CreateHost(HostKind.Standard);
                }

                // Raised on deselection too, when DecoratorContent returns null.
                RaisePropertyChanged("DrawingUI");
            }
        }

        public SymbolEditor DecoratorContent()
        {
            return decoratorGrid;
        }

        /// <summary>The drawing view the decorator is edited in (the active view when this list is the tracked one).</summary>
        public SymbolEditor K() => DecoratorContent();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Helpers

        internal IUndoableAction CreateAddRepeatPartCommand()
        {
            return new AddRepeatPartCommand(collection, Controller);
        }

        internal IUndoableAction CreateRemoveRepeatPartCommand()
        {
            // Returns null when nothing is selected, so a caller must check before executing the
            // result.
            if (GetSelectedItem() != null)
                return new RemoveRepeatPartCommand(collection, GetSelectedItem());
            return null;
        }

        /// <summary>
        /// These two names simply forward to the repeat part command factories above.
        /// </summary>
        internal IUndoableAction CreateAddAction() => CreateAddRepeatPartCommand();

        internal IUndoableAction CreateRemoveAction() => CreateRemoveRepeatPartCommand();

        #endregion
    }
}
