/*
 * Defines the containers and editor hosts that present one ExperimentRunner's parts in the
 * workbench. Containers supply a title format, a ViewType constant and usually a
 * ViewContainerKind. Item hosts build an editor source object in the constructor, hand it to an
 * IViewFactory in CreateViewUsing and expose it as ViewUI. The facility, runtime, external and
 * dashboard hosts keep their context objects on the model's facility model: the first host for a
 * slot creates and stores the context, later ones reuse it and attach the current controller's
 * options link. The property, state, event and expression-function hosts pass the factory's view
 * back to their source, clear it when a close is allowed, and dispose the source with the host.
 */
using System;
using AddInRegistry;
using AgentModel;
using AgentPopulations;
using App.Containers;
using App.Drawing;
using App.Gauges;
using App.ListViews;
using App.Model;
using App.ResourceLogs;
using App.Support2;
using App.Tokens;
using App.ViewStates;
using Commands;
using Constraints;
using Engine;
using PropertyGrid;
using ChangeKind = AgentPopulations.ChangeKind;
using ItemViewBase = AgentModel.ItemViewBase;

namespace App.Containers {
    /// <summary>
    /// Container whose title format and container kind are both fixed by the caller at
    /// construction; it reports no description.
    /// </summary>
    internal class CustomTitleView : ViewHostBase {
        public CustomTitleView(ViewHostBase parent, System.String titleFormat, ViewContainerKind containerType) : base(parent) {
            this.titleFormat = titleFormat;
            this.containerType = containerType;
        }

        protected override System.String ViewTitleFormat {
            get {
                return titleFormat;
            }
        }

        protected override System.String ViewDescription {
            get {
                return null;
            }
        }

        public override System.Int32 ViewType {
            get {
                return 87;
            }
        }

        protected override ViewContainerKind ContainerType {
            get {
                return containerType;
            }
        }

        private System.String titleFormat;

        private ViewContainerKind containerType;
    }

    /// <summary>
    /// Top-level container built with no parent; the export settings it holds decide its container
    /// kind.
    /// </summary>
    internal class ModelContainerView : ViewHostBase {
        public ModelContainerView(ExportSettings settings) : base(null) {
            exportSettings = settings;
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.jW();
            }
        }

        protected override System.String ViewDescription {
            get {
                return null;
            }
        }

        public override System.Int32 ViewType {
            get {
                return 25;
            }
        }

        /// <summary>
        /// exportSettings.v() is read on every access, so the kind can change after construction.
        /// </summary>
        protected override ViewContainerKind ContainerType {
            get {
                if (exportSettings.v()) {
                    return ViewContainerKind.Option0;
                }

                return ViewContainerKind.Option1;
            }
        }

        private readonly ExportSettings exportSettings;
    }

    /// <summary>
    /// Container that should exist only while the model supports a facility view; it subscribes to
    /// the model's facility-view changes in its constructor.
    /// </summary>
    internal class ItemStatusView : ViewHostBase {
        public ItemStatusView(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            this.controller = controller;
            this.model = model;
            this.model.AddFacilityViewChanged(new System.EventHandler(this.OnFacilityViewChanged));
        }

        /// <summary>
        /// On each change the view is created if needed and renamed to the model's current name
        /// while support lasts, and closed otherwise.
        /// </summary>
        private void OnFacilityViewChanged(System.Object sender, System.EventArgs e) {
            if (model.SupportsFacilityView()) {
                CreateViewIfNeeded(controller.GetHostWindow());
                UpdateName(controller.GetHostWindow(), model.Name);
            } else {
                CloseView(controller.GetHostWindow());
            }
        }

        /// <summary>
        /// The check applies to every caller, not only the change handler, so no view is created
        /// while the model lacks facility-view support.
        /// </summary>
        public override System.Object CreateViewIfNeeded(IWorkbenchServices services) {
            if (model.SupportsFacilityView()) {
                return base.CreateViewIfNeeded(services);
            } else {
                return null;
            }
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.FacilityViewTitle();
            }
        }

        protected override System.String ViewDescription {
            get {
                return null;
            }
        }

        public override System.Int32 ViewType {
            get {
                return 31;
            }
        }

        protected override ViewContainerKind ContainerType {
            get {
                return ViewContainerKind.Option3;
            }
        }

        private readonly ExperimentRunner model;

        private readonly ProjectController controller;
    }
}

namespace App.Gauges {
    /// <summary>
    /// Hosts the facility editor on the facility model's primary context, which
    /// FacilityRuntimeViewHost uses as well.
    /// </summary>
    internal class FacilityViewHost : ItemViewBase {
        public FacilityViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model,
            ILibraryCollection libraries) : base(parent) {
            // A primary context of another type gives null from the as-cast and is replaced by a
            // new ObjectView.
            ObjectView objectView = model.GetFacilityModel().GetPrimaryContext() as ObjectView;
            // When no ObjectView exists, a new one is made for the model and stored so later hosts
            // find it; an existing one is re-pointed at this controller's options link through its
            // ChangeKind interface.
            if (objectView == null) {
                objectView = new ObjectView(model, controller.GetOptionsLink());
                model.GetFacilityModel().SetPrimaryContext((IErrorTracker)objectView);
            }
            else {
                ((ChangeKind)objectView).SetSelectionHandler(controller.GetOptionsLink());
            }

            // The editor receives the libraries passed in and gets the controller as its editor
            // context.
            facilityView = new FacilityView(objectView, libraries);
            facilityView.SetEditorContext(controller);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public FacilityView GetFacilityView() {
            return facilityView;
        }

        /// <summary>
        /// Among the hosts here, only this one and FacilityRuntimeViewHost override OpenIfClosed to
        /// return true.
        /// </summary>
        public override System.Boolean OpenIfClosed {
            get {
                return true;
            }
        }

        public override System.Int32 ViewType {
            get {
                return 1;
            }
        }

        /// <summary>
        /// The factory turns the held FacilityView into the displayed view; ViewUI returns the
        /// FacilityView itself, not that result.
        /// </summary>
        protected override System.Object CreateViewUsing(IViewFactory factory) {
            return factory.CreateFacilityView(facilityView);
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.FacilityViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetFacilityView();
            }
        }

        private FacilityView facilityView;
    }

    /// <summary>
    /// Runtime counterpart of FacilityViewHost: same primary-context lookup and storage, but the
    /// editor is a FacilityRuntime and needs no libraries.
    /// </summary>
    internal class FacilityRuntimeViewHost : ItemViewBase {
        public FacilityRuntimeViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            // Sharing the primary context means whichever of the two facility hosts is built first
            // creates the ObjectView.
            ObjectView objectView = model.GetFacilityModel().GetPrimaryContext() as ObjectView;
            if (objectView == null) {
                objectView = new ObjectView(model, controller.GetOptionsLink());
                model.GetFacilityModel().SetPrimaryContext((IErrorTracker)objectView);
            }
            else {
                ((ChangeKind)objectView).SetSelectionHandler(controller.GetOptionsLink());
            }

            runtimeView = new FacilityRuntime(objectView);
            runtimeView.SetEditorContext(controller);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public FacilityRuntime GetRuntimeView() {
            return runtimeView;
        }

        public override System.Boolean OpenIfClosed {
            get {
                return true;
            }
        }

        public override System.Int32 ViewType {
            get {
                return 2;
            }
        }

        protected override System.Object CreateViewUsing(IViewFactory factory) {
            return factory.CreateFacilityRuntimeView(runtimeView);
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.FacilityViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetRuntimeView();
            }
        }

        private FacilityRuntime runtimeView;
    }

    /// <summary>
    /// Hosts the external source editor on the facility model's secondary context, an ExternalInfo
    /// that ExternalSymbolsViewHost uses as well.
    /// </summary>
    internal class ExternalViewHost : ItemViewBase {
        public ExternalViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            ExternalInfo externalInfo = model.GetFacilityModel().GetSecondaryContext() as ExternalInfo;
            if (externalInfo == null) {
                // A new ExternalInfo is built from the facility model rather than the runner, and
                // is stored as the secondary context.
                externalInfo = new ExternalInfo(model.GetFacilityModel(), controller.GetOptionsLink());
                model.GetFacilityModel().SetSecondaryContext((IErrorTracker)externalInfo);
            }
            else {
                ((ChangeKind)externalInfo).SetSelectionHandler(controller.GetOptionsLink());
            }

            externalView = new ExternalSource(externalInfo);
            externalView.SetEditorContext(controller);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ExternalSource GetExternalView() {
            return externalView;
        }

        public override System.Int32 ViewType {
            get {
                return 0;
            }
        }

        protected override System.Object CreateViewUsing(IViewFactory factory) {
            return factory.CreateExternalView(externalView);
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.ExternalViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetExternalView();
            }
        }

        private ExternalSource externalView;
    }

    /// <summary>
    /// Uses the same secondary ExternalInfo as ExternalViewHost, but edits externalInfo.ak() and
    /// sets the options link on ak() every time, including right after creating the ExternalInfo.
    /// </summary>
    internal class ExternalSymbolsViewHost : ItemViewBase {
        public ExternalSymbolsViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            ExternalInfo externalInfo = model.GetFacilityModel().GetSecondaryContext() as ExternalInfo;
            if (externalInfo == null) {
                externalInfo = new ExternalInfo(model.GetFacilityModel(), controller.GetOptionsLink());
                model.GetFacilityModel().SetSecondaryContext((IErrorTracker)externalInfo);
            }

            ((ChangeKind)externalInfo.ak()).SetSelectionHandler(controller.GetOptionsLink());
            // The symbols editor is built on ak(), not on the ExternalInfo itself.
            symbolsView = new ExternalSymbolSource(externalInfo.ak());
            symbolsView.SetEditorContext(controller);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ExternalSymbolSource GetExternalSymbolsView() {
            return symbolsView;
        }

        public override System.Int32 ViewType {
            get {
                return 68;
            }
        }

        protected override System.Object CreateViewUsing(IViewFactory factory) {
            return factory.CreateExternalAdditionalSymbolsView(symbolsView);
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.ExternalAdditionalSymbolsViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetExternalSymbolsView();
            }
        }

        private ExternalSymbolSource symbolsView;
    }
}

namespace App.Containers {
    /// <summary>
    /// Container for external content; unlike the other containers here it reports an empty,
    /// non-null description.
    /// </summary>
    internal class ExternalFileView : ViewHostBase {
        public ExternalFileView(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            this.controller = controller;
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.ExternalViewTitle();
            }
        }

        public override System.Int32 ViewType {
            get {
                return 69;
            }
        }

        protected override System.String ViewDescription {
            get {
                return System.String.Empty;
            }
        }

        protected override ViewContainerKind ContainerType {
            get {
                return ViewContainerKind.Option1;
            }
        }

        private ProjectController controller;
    }
}

namespace App.Gauges {
    /// <summary>
    /// Dashboard editor on the tertiary context. A newly made AdditionalInfo is attached to the
    /// runner before it is stored, while a reused one only gets the options link.
    /// </summary>
    internal class DashboardViewHost : ItemViewBase {
        public DashboardViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            AdditionalInfo additionalInfo = model.GetFacilityModel().GetTertiaryContext() as AdditionalInfo;
            if (additionalInfo == null) {
                additionalInfo = new AdditionalInfo(model.GetFacilityModel(), controller.GetOptionsLink());
                additionalInfo.AttachRunner(model);
                model.GetFacilityModel().SetTertiaryContext((IErrorTracker)additionalInfo);
            }
            else {
                ((ChangeKind)additionalInfo).SetSelectionHandler(controller.GetOptionsLink());
            }

            dashboardView = new DashboardElement(additionalInfo);
            dashboardView.SetEditorContext(controller);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public DashboardElement GetDashboardView() {
            return dashboardView;
        }

        public override System.Int32 ViewType {
            get {
                return 4;
            }
        }

        protected override System.Object CreateViewUsing(IViewFactory factory) {
            return factory.CreateDashboardView(dashboardView);
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.DashboardViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetDashboardView();
            }
        }

        private DashboardElement dashboardView;
    }
}

namespace App.Containers {
    /// <summary>
    /// Plain container with a title and a ViewType; it keeps the base ContainerType.
    /// </summary>
    internal class SummaryView : ViewHostBase {
        public SummaryView(ViewHostBase parent) : base(parent) {
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.DefinitionsViewTitle();
            }
        }

        protected override System.String ViewDescription {
            get {
                return null;
            }
        }

        public override System.Int32 ViewType {
            get {
                return 5;
            }
        }
    }
}

namespace App.Gauges {
    /// <summary>
    /// Property editor host; PropertySource works on the properties copy rather than on the
    /// PropertyDefinitionSet returned by Bw().
    /// </summary>
    internal class PropertyViewHost : ItemViewBase {
        public PropertyViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            // The list shown follows the model's properties: each change of the set is made to it
            // at the same place.
            definitions = model.GetFacilityModel().Bw();
            // Because the copy is built through a new List, later changes to definitions reach
            // properties only through OnDefinitionsChanged.
            properties = new System.ComponentModel.BindingList<PropertyDefinition>(new System.Collections.Generic.List<PropertyDefinition>(definitions.GetList()));
            definitions.ListChanged += OnDefinitionsChanged;
            propertyView = new PropertySource(controller, properties, model);
        }

        /// <summary>
        /// Handles four ListChangedType values, with indexes that refer to definitions after its
        /// change; for ItemDeleted, NewIndex is the removed position. A move from 0 to 2 removes
        /// properties[0] and inserts definitions[2], the moved item, at 2. ItemChanged replaces the
        /// entry in place, so properties raises its own ItemChanged for bound views.
        /// </summary>
        private void OnDefinitionsChanged(object sender, System.ComponentModel.ListChangedEventArgs e) {
            switch (e.ListChangedType) {
            case System.ComponentModel.ListChangedType.ItemAdded:
                properties.Insert(e.NewIndex, definitions[e.NewIndex]);
                break;
            case System.ComponentModel.ListChangedType.ItemDeleted:
                properties.RemoveAt(e.NewIndex);
                break;
            case System.ComponentModel.ListChangedType.ItemMoved:
                properties.RemoveAt(e.OldIndex);
                properties.Insert(e.NewIndex, definitions[e.NewIndex]);
                break;
            case System.ComponentModel.ListChangedType.ItemChanged:
                properties[e.NewIndex] = definitions[e.NewIndex];
                break;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public PropertySource GetPropertyView() {
            return propertyView;
        }

        public override System.Int32 ViewType {
            get {
                return 26;
            }
        }

        /// <summary>
        /// The as-cast gives null when the factory's view does not implement IItemSelector of
        /// IItemDescriptor, and that null is what propertyView.A then receives.
        /// </summary>
        protected override System.Object CreateViewUsing(IViewFactory factory) {
            object view = factory.CreatePropertyView(propertyView);
            IItemSelector<Dorvetec.IItemDescriptor> selector = view as IItemSelector<Dorvetec.IItemDescriptor>;
            propertyView.A(selector);
            return view;
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.KE();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetPropertyView();
            }
        }

        /// <summary>
        /// The selector is cleared only after the base agrees to close, so a refused close keeps
        /// the view linked to the source.
        /// </summary>
        public override System.Boolean CheckCloseView(object view) {
            if (base.CheckCloseView(view)) {
                propertyView.A((IItemSelector<Dorvetec.IItemDescriptor>)null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// ListChanged is unhooked before disposal so the definition set stops calling a disposed
        /// host and no longer references it; the null check makes a second Dispose skip this step.
        /// </summary>
        protected override void Dispose(System.Boolean disposing) {
            if (disposing && propertyView != null) {
                definitions.ListChanged -= OnDefinitionsChanged;
                propertyView.Dispose();
                propertyView = null;
            }

            base.Dispose(disposing);
        }

        private PropertySource propertyView;

        private PropertyDefinitionSet definitions;

        private System.ComponentModel.BindingList<PropertyDefinition> properties;
    }

    /// <summary>
    /// States editor built from GetStates().dYX; it follows PropertyViewHost's pattern of handing
    /// the view to the source and disposing it, but keeps no list of its own.
    /// </summary>
    internal class StateViewHost : ItemViewBase {
        public StateViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            stateView = new StatesView(controller, model.GetFacilityModel().GetStates().dYX, model);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public StatesView GetStateView() {
            return stateView;
        }

        public override System.Int32 ViewType {
            get {
                return 27;
            }
        }

        /// <summary>
        /// Hands the factory's view to stateView.A; CheckCloseView undoes this with null once a
        /// close is allowed.
        /// </summary>
        protected override System.Object CreateViewUsing(IViewFactory factory) {
            object view = factory.CreateStateView(stateView);
            IItemSelector<Dorvetec.IItemDescriptor> selector = view as IItemSelector<Dorvetec.IItemDescriptor>;
            stateView.A(selector);
            return view;
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.StatesViewTitle;
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetStateView();
            }
        }

        public override System.Boolean CheckCloseView(object view) {
            if (base.CheckCloseView(view)) {
                stateView.A((IItemSelector<Dorvetec.IItemDescriptor>)null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// stateView is set to null after disposal, so repeated Dispose calls do nothing further
        /// here.
        /// </summary>
        protected override void Dispose(System.Boolean disposing) {
            if (disposing && stateView != null) {
                stateView.Dispose();
                stateView = null;
            }

            base.Dispose(disposing);
        }

        private StatesView stateView;
    }

    /// <summary>
    /// Events editor built from GetEvents().Cky, with the same create, close and dispose handling
    /// as StateViewHost.
    /// </summary>
    internal class EventViewHost : ItemViewBase {
        public EventViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            eventView = new EventsView(controller, model.GetFacilityModel().GetEvents().Cky, model);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public EventsView GetEventView() {
            return eventView;
        }

        public override System.Int32 ViewType {
            get {
                return 28;
            }
        }

        protected override System.Object CreateViewUsing(IViewFactory factory) {
            object view = factory.CreateEventView(eventView);
            IItemSelector<Dorvetec.IItemDescriptor> selector = view as IItemSelector<Dorvetec.IItemDescriptor>;
            eventView.A(selector);
            return view;
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.EventsViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetEventView();
            }
        }

        /// <summary>
        /// A refused close leaves eventView linked to the view it received in CreateViewUsing.
        /// </summary>
        public override System.Boolean CheckCloseView(object view) {
            if (base.CheckCloseView(view)) {
                eventView.A((IItemSelector<Dorvetec.IItemDescriptor>)null);
                return true;
            }

            return false;
        }

        protected override void Dispose(System.Boolean disposing) {
            if (disposing && eventView != null) {
                eventView.Dispose();
                eventView = null;
            }

            base.Dispose(disposing);
        }

        private EventsView eventView;
    }

    /// <summary>
    /// Expression-function editor built from GetChildQueries(), with the same create, close and
    /// dispose handling as StateViewHost.
    /// </summary>
    internal class ExpressionFunctionViewHost : ItemViewBase {
        public ExpressionFunctionViewHost(ViewHostBase parent, ProjectController controller, ExperimentRunner model) : base(parent) {
            functionView = new ExpressionFunctionSource(controller, model.GetFacilityModel().GetChildQueries(), model);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionFunctionSource GetExpressionFunctionView() {
            return functionView;
        }

        public override System.Int32 ViewType {
            get {
                return 49;
            }
        }

        protected override System.Object CreateViewUsing(IViewFactory factory) {
            object view = factory.CreateExpressionFunctionView(functionView);
            IItemSelector<Dorvetec.IItemDescriptor> selector = view as IItemSelector<Dorvetec.IItemDescriptor>;
            functionView.A(selector);
            return view;
        }

        protected override System.String ViewTitleFormat {
            get {
                return LocalizedStrings.ExpressionFunctionsViewTitle();
            }
        }

        public override ISelectionProvider ViewUI {
            get {
                return GetExpressionFunctionView();
            }
        }

        public override System.Boolean CheckCloseView(object view) {
            if (base.CheckCloseView(view)) {
                functionView.A((IItemSelector<Dorvetec.IItemDescriptor>)null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposes functionView only once; later calls find it null and go straight to the base.
        /// </summary>
        protected override void Dispose(System.Boolean disposing) {
            if (disposing && functionView != null) {
                functionView.Dispose();
                functionView = null;
            }

            base.Dispose(disposing);
        }

        private ExpressionFunctionSource functionView;
    }
}
