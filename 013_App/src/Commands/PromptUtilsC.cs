using System.ComponentModel;
using System;
using App.Diagnostics;
using App.EditHelpers;
using App.Model;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using PropertyGrid;
using ValueProviders;

namespace Commands
{
    // This class keeps the list of breakpoints of all models in sync
    // with the list that shows them
    internal class NodeListBinder
    {
        /// <summary>
        /// This represents the view collection that wraps the breakpoints
        /// </summary>
        public class NodeBindingList : CompositeBindingList<Breakpoint>, ITypedList
        {
            // We want to cache this because this is used rather often
            // and this PropertyDescriptorCollection is immutable
            private static readonly PropertyDescriptorCollection cachedProps = System.ComponentModel.TypeDescriptor.GetProperties(typeof(Breakpoint));

            /// <summary>
            /// Constructs a view collection from a list of breakpoints
            /// </summary>
            public NodeBindingList(BindingList<Breakpoint> diagrams) : base([diagrams])
            { }

            /// <summary>
            /// Gets the item property collection
            /// </summary>
            /// <param name="listAccessors"></param>
            /// <returns></returns>
            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                // The same descriptor collection is returned for any accessor path, because the
                // items are always breakpoints.
                return cachedProps;
            }

            /// <summary>
            /// Gets the list name, we don't have a list name so we just ignore this
            /// and return null
            /// </summary>
            /// <param name="listAccessors"></param>
            /// <returns></returns>
            public string GetListName(PropertyDescriptor[] listAccessors)
            {
                return null;
            }

            // The model's breakpoint list joins (a) or leaves (b) the combined view.
            public void a(BindingList<Breakpoint> diagrams) => this.AddList(diagrams);

            public void b(BindingList<Breakpoint> diagrams) => this.RemoveList(diagrams);

            /// <summary>
            /// Tells the bound list to reload every row.
            /// </summary>
            public void ResetBindings() => this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// The project controller used to show the selected items
        /// </summary>
        ProjectController _promptUtils;

        /// <summary>
        /// The model whose breakpoints are shown
        /// </summary>
        ExperimentRunner _stateDiagramControl;

        /// <summary>
        /// The collection that holds the breakpoints of all models
        /// </summary>
        readonly NodeBindingList _simBrowserExodusCollection;

        /// <summary>
        /// The list that is notified when a breakpoint gets selected
        /// </summary>
        IListSelectionListener simBrowserFromMain;

        /// <summary>
        /// Constructor used to create the breakpoint collection
        /// </summary>
        public NodeListBinder(ProjectController promptUtils, ExperimentRunner stateDiagramControl)
        {
            _promptUtils = promptUtils;
            _stateDiagramControl = stateDiagramControl;
            // The active model's breakpoints come first; those of every other model are added
            // after them.
            _simBrowserExodusCollection = new NodeBindingList(_stateDiagramControl.GetBindingItems());
            foreach (ExperimentRunner model in _stateDiagramControl.Model.DXe)
            {
                if (model != _stateDiagramControl)
                {
                    _simBrowserExodusCollection.a(model.GetBindingItems());
                }
            }

            // The handlers keep this binder alive as long as the model raises events; none of them
            // is ever removed.
            _stateDiagramControl.AddReplacementRequested(new EventHandler(StateDiagramStateCurrentUserActionChanged));
            _stateDiagramControl.AddRefreshed(new EventHandler(StateDiagramControl_SelectionChanged));
            _stateDiagramControl.Model.A(new EventHandler<ItemEventArgs>(StateDiagramStatusAdded));
            _stateDiagramControl.Model.A(new Action<ExperimentRunner>(StateDiagramStatusRemoved));
        }

        private void StateDiagramStateCurrentUserActionChanged(object sender, EventArgs e)
        {
            // A full reset tells the bound list to reload every row.
            NodeList.ResetBindings();
        }

        private void StateDiagramControl_SelectionChanged(object sender, EventArgs e)
        {
            // A selection that is not a breakpoint is ignored.
            if (_stateDiagramControl.ActiveModel == null || _stateDiagramControl.ActiveModel.GetRunClock() == null)
                return;

            Breakpoint breakpoint = _stateDiagramControl.ActiveModel.GetRunClock().BreakSource as Breakpoint;
            if (breakpoint != null && simBrowserFromMain != null)
            {
                int selectedIndex = NodeList.IndexOf(breakpoint);
                // A breakpoint that is not in the combined list yields -1 and is not passed on.
                if (selectedIndex != -1)
                {
                    simBrowserFromMain.NotifyListItemSelected(selectedIndex);
                }
            }
        }

        /// <summary>
        /// This function is used to handle when a model is removed
        /// </summary>
        /// <param name="sender"></param>
        private void StateDiagramStatusRemoved(ExperimentRunner sender)
        {
            // The removed model's breakpoints leave the combined list so the view no longer shows
            // them.
            _simBrowserExodusCollection.b(sender.GetBindingItems());
        }

        /// <summary>
        /// This function is used to handle when a model is added
        /// </summary>
        private void StateDiagramStatusAdded(object sender, ItemEventArgs e)
        {
            _simBrowserExodusCollection.a(e.Item().GetBindingItems());
        }

        /// <summary>
        /// Gets the binding list that wraps the breakpoints
        /// </summary>
        public NodeBindingList NodeList
        {
            get { return _simBrowserExodusCollection; }
        }

        /// <summary>
        /// Sets the list that is notified when a breakpoint gets selected
        /// </summary>
        /// <param name="browser"></param>
        public void SetSelectionNotifier(IListSelectionListener browser)
        {
            this.simBrowserFromMain = browser;
        }

        /// <summary>
        /// Shows the given breakpoint
        /// </summary>
        /// <param name="item"></param>
        public void OpenNode(object item)
        {
            var selectedItem = item as Breakpoint;
            if (selectedItem != null)
            {
                // Items that are not breakpoints are ignored silently.
                _promptUtils.A(selectedItem, (PropertyGridContext)null, null);
            }
        }

        /// <summary>
        /// Shows the item that holds the given breakpoint
        /// </summary>
        /// <param name="item"></param>
        public void OpenComponent(object item)
        {
            var selectedItem = item as Breakpoint;
            if (selectedItem != null)
            {
                var owner = selectedItem.Manager as IGridObject;
                if (owner != null)
                {
                    // Nothing happens when the breakpoint's manager cannot be shown in the
                    // property grid.
                    _promptUtils.ActivateViewElement(selectedItem.Manager.GetBreakpointState(), owner, null);
                }
            }
        }

        /// <summary>
        /// Removes the given breakpoint
        /// </summary>
        /// <param name="item"></param>
        public void RemoveNode(object item)
        {
            var selectedItem = item as Breakpoint;
            if (selectedItem != null)
            {
                _promptUtils.HandleBreakpoint(selectedItem.Manager);
            }
        }

        /// <summary>
        /// Processes all breakpoints
        /// </summary>
        public void Refresh()
        {
            _promptUtils.ProcessBreakpointsInReverse();
        }
    }

    /// <summary>
    /// This is a utility that provides extensions for bitmaps
    /// </summary>
    internal static class ColorExtensions
    {
        public static void MapPixels(this System.Drawing.Bitmap input, System.Func<System.Drawing.Point, System.Drawing.Color> colorUnder)
        {
            var point = new System.Drawing.Point(0, 0);
            // SetPixel is called once per pixel, so the cost grows with width times height. The
            // callback gets the same Point value, updated before each call.
            for (int x = 0; x < input.Width; x++)
            {
                point.X = x;
                for (int y = 0; y < input.Height; y++)
                {
                    point.Y = y;
                    input.SetPixel(x, y, colorUnder(point));
                }
            }
        }

        /// <summary>
        /// This function returns a color by combining the passed in color with the color below
        /// </summary>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        /// <param name="topRelativeStrength"></param>
        /// <returns></returns>
        public static System.Drawing.Color BlendWith(this System.Drawing.Color top, System.Drawing.Color bottom, double topRelativeStrength)
        {
            // Each channel is a weighted mix, for example top 200, bottom 100 and strength 0.25
            // give 125. A strength outside 0 to 1 makes the result go outside 0 to 255, and the
            // byte cast then wraps it.
            var red = (byte)((double)top.R * topRelativeStrength + bottom.R * (1.0d - topRelativeStrength));
            var green = (byte)((double)top.G * topRelativeStrength + bottom.G * (1.0d - topRelativeStrength));
            var blue = (byte)((double)top.B * topRelativeStrength + bottom.B * (1.0d - topRelativeStrength));

            // Alpha is dropped, so the result is always fully opaque.
            return System.Drawing.Color.FromArgb(red, green, blue);
        }
    }
}
