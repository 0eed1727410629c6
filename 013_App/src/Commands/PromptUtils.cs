using App.Caching;
using App.ListViews;
using App.ResourceLogs;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using AddInDataSource = AddInRegistry.AddInDataSource;
using Editing;
using Parsing;
using Dorvetec.DorvetecEnums;
using AldaLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Support2;
using ProjectController = Commands.ProjectController;
using IWorkbenchServices = Commands.IWorkbenchServices;
using ViewContainerLayout = Commands.ViewContainerLayout;

#pragma warning disable CA1416

namespace Commands {

    internal sealed partial class ProjectController : IDisposable
    {
        public enum ImportMode : int
        {
            Skip = 0,
            Replace = 1,
            Merge = 2,
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private enum AnimationType : int
        {
            Coarse = 0,
            Smooth = 1,
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public enum DocumentationDensityType : int
        {
            Less = 0,
            Average = 1,
            More = 2,
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public enum DocumentationReportType : int
        {
            Interactive = 0,
            Printed = 1,
        }

        private delegate Task<bool> AsyncPromptHandler(string listTitle);

        public enum DisplayMode : int
        {
            Start = 0,
            Indeterminate = 1,
            Complete = 2,
            Running = 3,
            Paused = 4,
        }

        /// <summary>
        /// A utility to provide an input stream
        /// </summary>
        /// <returns></returns>
        public delegate Stream StreamFactory();

        internal enum ConfirmationResult : int
        {
            Accept = 0,
            Decline = 1,
        }

        [Flags]
        internal enum LoadOptions : int
        {
            None = 0,
            Recursive = 1,
            IncludeHidden = 2,
            Validate = 4,
            Force = 8,
        }

        private enum ImportMode2 : int
        {
            Compact = 0,
            Detailed = 1,
            Tree = 2,
            Grid = 3,
        }

        /// <summary>
        /// Offers the user the available updates of the referenced library objects
        /// and applies the ones that were accepted
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="libraries"></param>
        /// <returns></returns>
        private async Task ProcessMessageAsync(object argument, AddInDataSource.ReferenceList libraries)
        {
            // Without a host there is nothing to ask or notify, so no update is offered and
            // nothing is applied.
            if (host == null)
                return;

            string names = null;
            // The list of names is built only when the reference list has items; duplicates are
            // dropped so a model that references several outdated objects is named once.
            if (libraries.A() != null)
            {
                names = string.Join(Environment.NewLine, libraries.A().Where(DelegateCache.Instance.HasModelInstance).Select(DelegateCache.Instance.GetModelName).Distinct());
            }

            // An empty or blank name list still has to fill the placeholder of the question text,
            // so a fixed marker is shown instead.
            if (string.IsNullOrWhiteSpace(names))
                names = "[Unknown]";

            // The cast result is used directly, so the argument is expected to be an
            // AddInDataSource; any other type fails here. This branch asks a single yes or no
            // question and applies every item, not a selection.
            if (!(argument as AddInDataSource).Bg() && libraries.GetChoice() != ExportChoice.Member1)
            {
                if (!host.AskYesNoQuestion(string.Format(LocalizedStrings.UpdatesAvailableQuestion(), names)))
                    return;

                // The text step runs before applying, in the same order as on the selection path
                // below.
                await ProcessTextAsync(libraries, names);
                // Everything is applied with ExportChoice.Member0 here, whatever choice the
                // reference list carries.
                ConfirmAndApply(argument, libraries.A(), ExportChoice.Member0);
                return;
            }

            // For this reference kind the user is only informed and nothing is applied, not even
            // the accepted items.
            if (libraries.GetKind() == AddInDataSource.ReferenceKind.Fpc)
            {
                host.NotifyInformation(string.Format(LocalizedStrings.UpdatesAvailableButModelHasOverriddenProcesses(), names), false);
                return;
            }

            await ProcessTextAsync(libraries, names);

            // Each reference item gets its own row so the user can tick items one by one; the rows
            // keep the original order of the list.
            ChangeRowBindingList rows = new ChangeRowBindingList();
            if (libraries.A() != null)
            {
                foreach (AddInDataSource.ReferenceItem item in libraries.A())
                {
                    rows.Add(new ChangeSelectionRow(item));
                }
            }

            // Only confirming the dialog applies anything; cancelling leaves every object as it
            // is.
            if (host.PromptWithDataList(rows, LocalizedStrings.ObjectUpdatesTitle(), string.Format(LocalizedStrings.ObjectUpdatesPrompt()), false, false))
            {
                List<AddInDataSource.ReferenceItem> selected = new List<AddInDataSource.ReferenceItem>();
                // The selection may be empty, and ConfirmAndApply is still called with the empty
                // list and the list's own export choice.
                foreach (ChangeSelectionRow row in rows)
                {
                    if (row.IsSelected)
                        selected.Add(row.GetChangeInfo());
                }
                ConfirmAndApply(argument, selected, libraries.GetChoice());
            }
        }

        /// <summary>
        /// The rows of the object-updates dialog, one per reference item, in the list's order.
        /// </summary>
        private sealed class ChangeRowBindingList : System.ComponentModel.BindingList<ChangeSelectionRow>
        {
        }

        /// <summary>
        /// One reference item in the object-updates dialog: its library's name and whether the user
        /// ticked it for updating. Rows start unticked.
        /// </summary>
        private sealed class ChangeSelectionRow
        {
            private readonly AddInDataSource.ReferenceItem item;

            public ChangeSelectionRow(AddInDataSource.ReferenceItem item)
            {
                this.item = item;
            }

            public bool IsSelected { get; set; }

            public string Name => item.GetModel()?.Name;

            public AddInDataSource.ReferenceItem GetChangeInfo() => item;
        }
    }

    /// <summary>
    /// A named stream
    /// </summary>
    internal struct StreamEntry
    {
        /// <summary>
        /// The stream content
        /// </summary>
        public Stream Content;
        /// <summary>
        /// The name of the stream
        /// </summary>
        public string Name;
        /// <summary>
        /// An empty entry without name and content
        /// </summary>
        public static readonly StreamEntry Empty = new StreamEntry()
        { Content = null, Name = null };
    }

    /// <summary>
    /// This represents a single choice that the user can pick
    /// </summary>
    public readonly struct NamedValue
    {
        /// <summary>
        /// This represents the string representation for this choice
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// The item represented by this
        /// </summary>
        public readonly object Value;
        /// <summary>
        /// Constructs a choice
        /// </summary>
        /// <param name="text"></param>
        /// <param name="resultingChoice"></param>
        public NamedValue(string text, object resultingChoice)
        {
            // The name is what ToString returns, so it is the text a list control shows for this
            // choice.
            this.Name = text;
            Value = resultingChoice;
        }

        /// <summary>
        /// Converts the choice into a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // May be null when the choice was built with a null text.
            return Name;
        }
    }

    /// <summary>
    /// This represents a named geographic location
    /// </summary>
    public readonly struct NamedLocation
    {
        /// <summary>
        /// The string representation of this
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// The item being represented
        /// </summary>
        public readonly GeographicPoint Location;
        /// <summary>
        /// Constructs a named location
        /// </summary>
        /// <param name="text"></param>
        /// <param name="resultingChoice"></param>
        public NamedLocation(string text, GeographicPoint resultingChoice)
        {
            // The name and the point are stored as given, with no check for null or an empty text.
            this.Name = text;
            this.Location = resultingChoice;
        }
    }

    /// <summary>
    /// Holder for geographic points
    /// </summary>
    public class PointSet
    {
        /// <summary>
        /// The held points
        /// </summary>
        readonly GeographicPoint[] cfD;

        /// <summary>
        /// Constructs the geo point holder
        /// </summary>
        /// <param name="conversionPoints"></param>
        public PointSet(GeographicPoint[] conversionPoints)
        {
            // The array is kept by reference, so changes made by the caller to its elements stay
            // visible through Points.
            this.cfD = conversionPoints;
        }

        /// <summary>
        /// The held points
        /// </summary>
        public GeographicPoint[] Points
        {
            get { return cfD; }
        }
    }
}

namespace App.Drawing
{
    using Commands;

    internal class ModelViewDescriptor : ViewDescriptorBase
    {
        ModelEditorView _view;

        public ModelViewDescriptor(ProjectController promptUtils)
        {
            // The descriptor creates its view once and keeps it for its whole life, so every host
            // view it creates shows the same instance.
            _view = new ModelEditorView(promptUtils);
        }

        public ModelEditorView View => _view;

        protected override object CreateHostView(IWorkbenchServices viewHost)
        {
            // The container is fetched twice; a view is created only when both the services and
            // their primary container exist, otherwise null is returned.
            if (viewHost != null && viewHost.PrimaryViewContainer != null)
                return viewHost.PrimaryViewContainer.CreateStartView(_view);

            return null;
        }

        protected override string ViewTitleFormat => LocalizedStrings.StartViewTitle;

        public override ViewContainerLayout ItemType => ViewContainerLayout.Option4;
        /// <summary>
        /// The view type numbers tell the registered views apart: 1 for the start view and 2 for
        /// the snippet view.
        /// </summary>
        public override int ViewType => 1;
        public override ISelectionProvider ViewUI => _view;
    }

    internal class SimBitsViewDescriptor : ViewDescriptorBase
    {
        SimBitsPage _view;
        public SimBitsViewDescriptor(ProjectController promptUtils)
        {
            _view = new SimBitsPage(promptUtils);
        }

        public SimBitsPage View => _view;

        protected override object CreateHostView(IWorkbenchServices viewHost)
        {
            // Same guard as the start view: no services or no primary container means no host
            // view.
            if (viewHost != null && viewHost.PrimaryViewContainer != null)
                return viewHost.PrimaryViewContainer.CreateSimBitsView(_view);

            return null;
        }

        protected override string ViewTitleFormat => LocalizedStrings.SimBitsViewTitle;

        public override ViewContainerLayout ItemType => ViewContainerLayout.Option4;

        public override int ViewType => 2;

        public override ISelectionProvider ViewUI => _view;
    }
}

namespace Commands
{
    /// <summary>
    /// This represents the table for different views that can be shown
    /// </summary>
    internal class ViewSelector : EnumSelectorBase<AppViewType>
    {
        public readonly ModelEditorView ModelView;
        public readonly SimBitsPage SimBitsView;

        public ViewSelector(ProjectController promptUtils) : base(promptUtils)
        {
            // The descriptors are created here so that ModelView and SimBitsView refer to the same
            // instances that the registered descriptors show.
            App.Drawing.ModelViewDescriptor modelViewItem = new App.Drawing.ModelViewDescriptor(promptUtils);
            this.ModelView = modelViewItem.View;

            App.Drawing.SimBitsViewDescriptor simBitsItem = new App.Drawing.SimBitsViewDescriptor(promptUtils);
            this.SimBitsView = simBitsItem.View;

            // The list order is the order in which the two views are registered.
            views = new List<IViewDescriptor>() { modelViewItem, simBitsItem };
        }

        /// <summary>
        /// The conversion relies on the enum values matching the integers the base class stores.
        /// </summary>
        protected override int ToInt(AppViewType T)
        {
            return (int)T;
        }

        protected override AppViewType ToVal(int val)
        {
            return (AppViewType)val;
        }

        protected override AppViewType NoneType
        {
            get { return AppViewType.None; }
        }

        protected override ViewContainerLayout ItemType
        {
            get { return ViewContainerLayout.Option4; }
        }
    }
}
