/*
 * Turns command-bar commands into actions on the active project: moving an object to a typed or
 * current geographic position, building and switching the external view's symbol thumbnails,
 * reading and writing gauge and chart settings across the selection, importing geometry, and
 * placing or replacing catalog symbols. Many handlers come in pairs: an update handler sets a
 * CommandItem's enabled, visible or current value from the selection, and an execute handler
 * applies the change to each matching selected item inside one scope on the project context.
 * Imports flow from registered importers or geometry sources into ImportGeometry. ImportGeometry
 * checks size and bone counts, wraps the result in an AnimationTarget and, once the host confirms,
 * creates the symbol in the chosen mode. AnimationTarget and its ImportPreview hold the pending
 * geometry so the import form can size, turn and edit its animations before placement.
 */
namespace Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AddInRegistry;
    using AgentModel;
    using AgentPopulations;
    using App.Adapters;
    using App.Adapters2;
    using App.Caching;
    using App.Commands;
    using App.Containers;
    using App.Drawing;
    using App.Edits;
    using App.Gauges;
    using App.ListViews;
    using App.Memory;
    using App.ResourceLogs;
    using App.Support2;
    using ChartSettings = AgentModel.ChartSettings;
    using App.ViewStates;
    using Csv;
    using Presentation;
    using Dorvetec.DorvetecEnums;
    using Dorvetec.Subdermal;
    using EvlaRex;
    using SymbolEditor = AgentModel.SymbolEditor;
    using AnimationTarget = App.ListViews.AnimationTarget;

    internal sealed partial class ProjectController : System.IDisposable
    {
        #region Methods

        /// <summary>
        /// Moves the current model object to a latitude and longitude the user types. Nothing
        /// happens without a current object or a host. The prompt starts out filled with the
        /// object's present position, and confirmed values go back to world coordinates through the
        /// run's coordinate system.
        /// </summary>
        private void EditGeoPosition(CommandItem command)
        {
            if (CurrentModelObject == null)
            {
                return;
            }

            // The run settings are read once and supply the coordinate system for both the
            // outgoing and the returning conversion.
            var run = ActiveRun.GetSettings();

            // The object's world position goes through the coordinate system's A, and the
            // GeographicPoint it yields seeds the prompt; GeoCoordinate is a separate editable
            // object holding just its latitude and longitude.
            AldaLix.GeographicPoint position = run.GetCoordinateSystem().A(CurrentModelObject.Position);

            GeoCoordinate coordinate = new()
            {
                Latitude = position.Latitude,
                Longitude = position.Longitude,
            };

            // PromptWithObject works on the coordinate object itself, so the confirmed values are
            // read back from it; a false answer leaves the object where it was.
            if (host != null && host.PromptWithObject(coordinate, LocalizedStrings.MoveObjectToAddressTitle()))
            {
                // The edited latitude and longitude become a world point, and MoveSingleObjectTo
                // on the active link, cast to DrawingViewBase, receives it.
                AldaLix.Vector3 location = run.GetCoordinateSystem().GeographicToWorld(new AldaLix.GeographicPoint(coordinate.Latitude, coordinate.Longitude));
                ((DrawingViewBase)GetActiveLink()).MoveSingleObjectTo(location);
            }
        }

        /// <summary>
        /// The current location the host's geographic tools report, or null when they know none
        /// within the time allowed. The lookup runs off the calling thread, so waiting for it here
        /// does not block its own completion.
        /// </summary>
        private AldaLix.GeographicPoint? GetCurrentLocation()
        {
            // Without geographic tools on the host window the method answers null at once instead
            // of starting a lookup.
            IGeographicTools tools = GetHostWindow().GeographicTools;
            if (tools == null)
            {
                return null;
            }
            // The lookup is allowed ten seconds; Result makes the caller wait until the task
            // finishes, and whatever the tools return, null included, is passed straight through.
            return System.Threading.Tasks.Task.Run(() => tools.GetCurrentLocationAsync(System.TimeSpan.FromSeconds(10))).Result;
        }

        /// <summary>
        /// Moves the current model object to the location the host's geographic tools report. It
        /// needs a current object and a host window, and it gives up quietly when no location comes
        /// back, so the object is never moved to a default point.
        /// </summary>
        private void ApplyGeoPosition(CommandItem command)
        {
            if (CurrentModelObject == null)
            {
                return;
            }

            if (GetHostWindow() != null)
            {
                var point = GetCurrentLocation();

                if (!point.HasValue)
                {
                    return;
                }

                // Latitude and longitude are rebuilt into a fresh GeographicPoint and mapped to
                // world coordinates by the active run's coordinate system, the same conversion
                // EditGeoPosition uses after its prompt.
                AldaLix.Vector3 location = ActiveRun.GetSettings().GetCoordinateSystem().GeographicToWorld(new AldaLix.GeographicPoint(point.Value.Latitude, point.Value.Longitude));

                ((DrawingViewBase)GetActiveLink()).MoveSingleObjectTo(location);
            }
        }

        /// <summary>
        /// These one-line handlers ignore the command and forward to the active node or active
        /// object, which they use without a null check, so they rely on one being present when they
        /// run.
        /// </summary>
        private void RunCommandAn(CommandItem command)
        {
            GetActiveNode().MoveAllObjectsToLayer();
        }

        private void RunCommandAo(CommandItem command)
        {
            GetActiveNode().ResetDefaults();
        }

        private void RunCommandAp(CommandItem command)
        {
            GetActiveObject().CanCutSelection();
        }

        /// <summary>
        /// The command's current value, turned into a string, is passed as the layer name to
        /// MoveSelectedToLayer; a value of "Walls" names the layer "Walls".
        /// </summary>
        private void RunNamedCommandD(CommandItem command)
        {
            GetActiveObject().MoveSelectedToLayer(command.GetCurrentValue().ToString());
        }

        private void RunCommandAq(CommandItem command)
        {
            GetActiveObject().AddTextSymbol();
        }

        private void RunCommandAr(CommandItem command)
        {
            GetActiveObject().AddLinkSymbol();
        }

        private void RunCommandAr2(CommandItem command)
        {
            GetActiveObject().AddConnectorSymbol();
        }

        private void RunCommandAs(CommandItem command)
        {
            GetActiveObject().AddSubgraphSymbol();
        }

        /// <summary>
        /// As with the layer command, the current value becomes a string and is used as the look
        /// name.
        /// </summary>
        private void RunNamedCommandE(CommandItem command)
        {
            GetActiveObject().SelectActiveLook(command.GetCurrentValue().ToString());
        }

        private void RunCommandAt(CommandItem command)
        {
            GetActiveObject().CanRemoveSelectedPoint();
        }

        private void RunNamedCommandF(CommandItem command)
        {
            GetActiveObject().ValidateLayerName(command.GetCurrentValue().ToString());
        }

        private void RunCommandAu(CommandItem command)
        {
            GetActiveObject().RemoveSelectedPoint();
        }

        private void RunCommandAv(CommandItem command)
        {
            GetActiveObject().HasDecoratedSymbol();
        }

        private void RunCommandAw(CommandItem command)
        {
            GetActiveObject().RemoveActiveSymbol();
        }

        private void RunCommandAx(CommandItem command)
        {
            GetActiveObject().ResetActiveSymbolToExternal();
        }

        private void RunCommandAy(CommandItem command)
        {
            GetActiveObject().AddAdditionalSymbol();
        }

        /// <summary>
        /// Starts from the shared can-draw state and narrows it only when that state left the
        /// command enabled. The command then stays enabled just when the active node's selection
        /// holds exactly one item and that item is a ChartSettings; any other selection, or no
        /// node, disables it.
        /// </summary>
        private void UpdateImportEnabled(CommandItem command)
        {
            SetCanDrawState(command);
            if (command.IsEnabled())
            {
                command.SetEnabled(GetActiveNode() != null && GetActiveNode().GetProject().GetSelection().IsSingle() && GetActiveNode().GetProject().GetSelection().GetFirst() is ChartSettings);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the container's external source only while the active view is the External model
        /// view, that is, while activeViewKey equals what the container's A gives for
        /// ModelViewType.External. No key, no container or any other active view gives null.
        /// </summary>
        internal ExternalSource ActiveModelView()
        {
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.External))
            {
                return GetModelViewContainer().cJf;
            }

            return null;
        }

        /// <summary>
        /// The has-selection state decides first; the external source's CanResetGraphics is
        /// consulted only when the command is still enabled after that.
        /// </summary>
        private void UpdateActiveModelState(CommandItem command)
        {
            SetHasSelectionState(command);
            if (command.IsEnabled())
            {
                command.SetEnabled(ActiveModelView().CanResetGraphics());
            }
        }

        /// <summary>
        /// Does nothing unless the external model view is active.
        /// </summary>
        private void ResetActiveModelView(CommandItem command)
        {
            if (ActiveModelView() != null)
            {
                ActiveModelView().ResetGraphics();
            }
        }

        /// <summary>
        /// Formats the first selected item's instance name into the caption through the localized
        /// pattern. It falls back to the literal "[None]" when there is no active node or the first
        /// selected item is not a ChartSettings; only the first item counts, even with several
        /// selected.
        /// </summary>
        private void ShowInstanceName(CommandItem command)
        {
            var name = "[None]";

            ChartSettings settings = null;

            if (GetActiveNode() != null)
            {
                settings = GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings;
            }

            if (settings != null)
            {
                name = settings.Cm().InstanceName;
            }

            command.SetCaption(string.Format(LocalizedStrings.KM(), name));
        }

        /// <summary>
        /// Builds the drop-down for drawing one of the selected chart's queues: one menu item per
        /// name in QueueStateNames, each raising DrawSpecificAttachedQueue with that name as its
        /// parameter. A missing or empty name list yields a single NoQueuesAvailable item bound to
        /// the None command, so the list is never empty; null comes back when the first selected
        /// item is not a ChartSettings.
        /// </summary>
        private object BuildAttachedQueueOptions(CommandItem command)
        {
            ChartSettings settings = null;

            if (GetActiveNode() != null)
            {
                settings = GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings;
            }

            if (settings != null)
            {
                var items = new List<IMenuItem>();
                var names = settings.QueueStateNames;

                if (names != null)
                {
                    foreach (var name in names)
                    {
                        items.Add(new CommandMenuItem(name, DorvetecCommand.DrawSpecificAttachedQueue, name));
                    }
                }

                // A chart with queue states "In" and "Out" gives two items; one with no queue
                // states gives only the placeholder.
                if (items.Count == 0)
                {
                    items.Add(new CommandMenuItem(LocalizedStrings.NoQueuesAvailable(), DorvetecCommand.None, null));
                }

                return items;
            }

            return null;
        }

        /// <summary>
        /// Same shape as the queue menu, but reads ListStateNames and raises
        /// DrawSpecificAttachedStatusPie for the chosen name.
        /// </summary>
        private object BuildAttachedStatusPieOptions(CommandItem command)
        {
            ChartSettings settings = null;

            if (GetActiveNode() != null)
            {
                settings = GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings;
            }

            if (settings != null)
            {
                var items = new List<IMenuItem>();
                var names = settings.ListStateNames;

                if (names != null)
                {
                    foreach (var name in names)
                    {
                        items.Add(new CommandMenuItem(name, DorvetecCommand.DrawSpecificAttachedStatusPie, name));
                    }
                }

                if (items.Count == 0)
                {
                    items.Add(new CommandMenuItem(LocalizedStrings.NoListStatesAvailable(), DorvetecCommand.None, null));
                }

                return items;
            }

            return null;
        }

        /// <summary>
        /// Reads the same ListStateNames and uses the same placeholder as the pie builder, so for
        /// the same selection both menus list the same states; only the raised command differs.
        /// </summary>
        private object BuildAttachedStatusBarOptions(CommandItem command)
        {
            ChartSettings settings = null;

            if (GetActiveNode() != null)
            {
                settings = GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings;
            }

            if (settings != null)
            {
                var items = new List<IMenuItem>();
                var names = settings.ListStateNames;

                if (names != null)
                {
                    foreach (var name in names)
                    {
                        items.Add(new CommandMenuItem(name, DorvetecCommand.DrawSpecificAttachedStatusBar, name));
                    }
                }

                if (items.Count == 0)
                {
                    items.Add(new CommandMenuItem(LocalizedStrings.NoListStatesAvailable(), DorvetecCommand.None, null));
                }

                return items;
            }

            return null;
        }

        /// <summary>
        /// Returns the external view's symbol source under the same active-view test as
        /// ActiveModelView, and null otherwise; the thumbnail handlers below test it for null
        /// before using it.
        /// </summary>
        private ExternalSymbolSource ThumbnailView()
        {
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.External))
            {
                return GetModelViewContainer().cJG;
            }

            return null;
        }

        /// <summary>
        /// Enabled exactly when an external symbol source exists.
        /// </summary>
        private void UpdateThumbnailState(CommandItem command)
        {
            command.SetEnabled(ThumbnailView() != null);
        }

        public void RefreshThumbnailState(CommandItem command)
        {
            UpdateThumbnailState(command);
        }

        /// <summary>
        /// Asks the external symbol source to add its default symbol; without an external view the
        /// command does nothing.
        /// </summary>
        public void ResetThumbnailView(CommandItem command)
        {
            if (ThumbnailView() != null)
            {
                ThumbnailView().AddDefaultSymbol();
            }
        }

        /// <summary>
        /// Sets the enabled state only: the command is enabled when the external view exists and
        /// its shown symbol can be removed.
        /// </summary>
        public void CommitThumbnailView(CommandItem command)
        {
            UpdateThumbnailState(command);
            if (command.IsEnabled())
            {
                command.SetEnabled(ThumbnailView().CanRemoveShownSymbol());
            }
        }

        /// <summary>
        /// Removes the symbol the external view shows; without the view nothing happens.
        /// </summary>
        public void CloseThumbnailView(CommandItem command)
        {
            if (ThumbnailView() != null)
            {
                ThumbnailView().RemoveShownSymbol();
            }
        }

        /// <summary>The symbol the external view's selection has selected (the one the caption counts).</summary>
        private bool IsDefaultElement(IStaticSymbol symbol)
        {
            // Compares by reference with the SelectedObject of the view's project, cast to
            // ObjectSelection; UpdateThumbnailCaption uses it as the predicate for locating the
            // selected symbol in the list.
            return symbol == ((global::Displays.ObjectSelection)ThumbnailView().GetProject()).SelectedObject;
        }

        /// <summary>
        /// Sets the command's identifier from the selected symbol's one-based position and the
        /// symbol count, and its value to a small image of the shown symbol.
        /// </summary>
        private void UpdateThumbnailCaption(CommandItem command)
        {
            UpdateThumbnailState(command);
            var index = 0;
            var count = 1;

            if (ThumbnailView() != null)
            {
                // SequenceHelper.A's result is clamped to at least 0 and the count to at least 1.
                // A result of -1 with three symbols passes 1 and 3 to the identifier format, and
                // an empty list passes 1 and 1.
                var found = SequenceHelper.A(ThumbnailView().GetSymbols(), IsDefaultElement);

                index = Math.Max(0, found);
                count = Math.Max(1, ThumbnailView().GetSymbols().Count());

                // An image is fetched only when the list holds more entries than index, so an
                // empty list keeps the previous placeholder.
                if (ThumbnailView().GetSymbols().Count() > index)
                {
                    // The shown symbol's A, given the shared outputBuffer and 128 by 128, yields
                    // an image. The image is shrunk to ThumbnailSize only when a different object
                    // comes back, so repeated updates returning the same image reuse the cached
                    // placeholder without scaling again.
                    var image = ThumbnailView().GetShownSymbol().A(outputBuffer, 128, 128);
                    if (ReferenceEquals(image, thumbnail) == false)
                    {
                        thumbnail = image;
                        placeholder = thumbnail.GetThumbnailImage(ThumbnailSize, ThumbnailSize, null, IntPtr.Zero);
                    }
                }
            }

            // The position is shown one-based, so index 0 is passed as 1.
            command.SetIdentifier(string.Format(LocalizedStrings.SelectSymbolIdentifier, index + 1, count));
            // placeholder persists between calls, so without an external view the command keeps
            // showing the last thumbnail built.
            command.SetCurrentValue(placeholder);
        }

        /// <summary>
        /// Builds one menu item per symbol of the external view, labelled with its zero-based
        /// position and carrying that position as the parameter SelectThumbnail reads back. Each
        /// image is shrunk to ThumbnailSize, and an absent view gives an empty list rather than
        /// null.
        /// </summary>
        private object BuildThumbnailItems(CommandItem command)
        {
            var items = new List<IMenuItem>();
            if (ThumbnailView() != null)
            {
                var index = 0;
                foreach (var symbol in ThumbnailView().GetSymbols())
                {
                    var image = symbol.A(outputBuffer, 128, 128);
                    image = image.GetThumbnailImage(ThumbnailSize, ThumbnailSize, null, IntPtr.Zero);
                    items.Add(new CommandMenuItem(index.ToString(), DorvetecCommand.SelectAdditionalExternalSymbol, index, image));
                    index++;
                }
            }

            return items;
        }

        public void SelectThumbnail(CommandItem command)
        {
            if (ThumbnailView() != null)
            {
                // The chosen item's parameter is cast to int and that many symbols are skipped, so
                // 2 selects the third symbol; a position past the end finds nothing and the shown
                // symbol stays.
                var symbol = ThumbnailView().GetSymbols().Skip((int)command.GetCurrentValue()).FirstOrDefault();
                if (symbol != null)
                {
                    ThumbnailView().ShowSymbol(symbol);
                }
            }
        }

        /// <summary>
        /// These handlers forward straight to the active node and ignore the command; like the
        /// object handlers above, they use GetActiveNode() without a null check.
        /// </summary>
        private void RunViewCommandAo(CommandItem command)
        {
            GetActiveNode().GetLicenseInfo();
        }

        private void RunViewCommandAp(CommandItem command)
        {
            GetActiveNode().CanCopySelection();
        }

        private void RunViewCommandAp2(CommandItem command)
        {
            GetActiveNode().CanCutSelection();
        }

        private void RunViewCommandAq(CommandItem command)
        {
            GetActiveNode().AddTextSymbol();
        }

        private void RunViewCommandAq2(CommandItem command)
        {
            GetActiveNode().AddLinkSymbol();
        }

        private void RunViewCommandAr(CommandItem command)
        {
            GetActiveNode().AddConnectorSymbol();
        }

        private void RunViewCommandAr2(CommandItem command)
        {
            GetActiveNode().AddSubgraphSymbol();
        }

        private void RunViewCommandAs(CommandItem command)
        {
            GetActiveNode().RemoveSelectedPoint();
        }

        private void RunViewCommandAs2(CommandItem command)
        {
            GetActiveNode().CanRemoveSelectedPoint();
        }

        #endregion

        #region Methods     

        /// <summary>
        /// True when the active node's selection, through its A, accepts the IsLookIndexItem
        /// predicate; no node gives false. The circle-gauge apply handler runs its loop only after
        /// this test passes.
        /// </summary>
        private bool HasModelNodes()
        {
            if (GetActiveNode() != null)
            {
                return GetActiveNode().GetProject().GetSelection().A(DelegateCache.Instance.IsLookIndexItem);
            }

            return false;
        }

        /// <summary>
        /// Calls action for each selected CircleGauge and skips other items. The whole loop runs
        /// inside one scope created on the project context's HUX, and the using block disposes that
        /// scope after the last item, even if an action throws.
        /// </summary>
        private void ForEachCircleGauge(Action<CircleGauge> action)
        {
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                if (GetActiveNode() != null)
                {
                    GetActiveNode().GetProject().GetSelection().ForEach(item =>
                    {
                        if (item is CircleGauge gauge)
                        {
                            action.Invoke(gauge);
                        }
                    });
                }
            }
        }

        private void SetHasModelNodes(CommandItem command)
        {
            command.SetEnabled(HasModelNodes());
        }

        /// <summary>
        /// Same test as HasModelNodes with IsLookIndexAltItem; it guards the linear-gauge loop.
        /// </summary>
        private bool HasCompositeNodes()
        {
            if (GetActiveNode() != null)
            {
                return GetActiveNode().GetProject().GetSelection().A(DelegateCache.Instance.IsLookIndexAltItem);
            }

            return false;
        }

        /// <summary>
        /// Linear-gauge counterpart of ForEachCircleGauge, with the same single scope around the
        /// loop.
        /// </summary>
        private void ForEachLinearGauge(Action<LinearGauge2> action)
        {
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                if (GetActiveNode() != null)
                {
                    GetActiveNode().GetProject().GetSelection().ForEach(item =>
                    {
                        if (item is LinearGauge2 gauge)
                        {
                            action.Invoke(gauge);
                        }
                    });
                }
            }
        }

        private void SetHasCompositeNodes(CommandItem command)
        {
            command.SetEnabled(HasCompositeNodes());
        }

        /// <summary>
        /// The IsRangeItem test that guards the ILookSettings readers and writers below.
        /// </summary>
        private bool HasLinkedProperties()
        {
            if (GetActiveNode() != null)
            {
                return GetActiveNode().GetProject().GetSelection().A(DelegateCache.Instance.IsRangeItem);
            }

            return false;
        }

        /// <summary>
        /// Visits each selected item implementing ILookSettings inside one HUX scope; the readers
        /// pass it to CommonValueFinder as their source of items, and the writers pass their Apply
        /// to it.
        /// </summary>
        private void ForEachLookSettings(Action<ILookSettings> action)
        {
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                if (GetActiveNode() != null)
                {
                    GetActiveNode().GetProject().GetSelection().ForEach(item =>
                    {
                        if (item is ILookSettings settings)
                        {
                            action.Invoke(settings);
                        }
                    });
                }
            }
        }

        private void SetHasProperties(CommandItem command)
        {
            command.SetEnabled(HasLinkedProperties());
        }

        /// <summary>
        /// The closure object carries this controller and the command into its A, which
        /// ForEachCircleGauge calls once per selected CircleGauge; nothing runs when the selection
        /// fails HasModelNodes.
        /// </summary>
        private void ApplyToModelNodesCommand(CommandItem command)
        {
            var applier = new GaugeStyleAkBClosure();
            applier.ecS = this;
            applier.ecs = command;
            if (HasModelNodes())
            {
                ForEachCircleGauge(applier.A);
            }
        }

        /// <summary>
        /// Same arrangement for selected LinearGauge2 items, guarded by HasCompositeNodes.
        /// </summary>
        private void ApplyToCompositeNodesCommand(CommandItem command)
        {
            var applier = new CompositeNodeApplier();
            applier.ecT = this;
            applier.ect = command;
            if (HasCompositeNodes())
            {
                ForEachLinearGauge(applier.A);
            }
        }

        /// <summary>
        /// Fills the command's value from the GetMinimumValue delegate over the selected
        /// ILookSettings. When CommonValueFinder reports no value, or the selection fails the range
        /// test, the value is set to null instead of being left as it was.
        /// </summary>
        private void ReadFloatProperty(CommandItem command)
        {
            SetHasProperties(command);
            if (HasLinkedProperties())
            {
                var hasValue = false;
                var value = CommonValueFinder.GetCommonValue<float, ILookSettings>(ForEachLookSettings, DelegateCache.Instance.GetMinimumValue, out hasValue);
                if (hasValue)
                {
                    command.SetCurrentValue(value);
                }
                else
                {
                    command.SetCurrentValue(null);
                }
            }
            else
            {
                command.SetCurrentValue(null);
            }
        }

        /// <summary>
        /// Parses the command's text as a float straight into writer.Value and hands it to each
        /// selected ILookSettings through writer.Apply. Text that does not parse, such as "abc",
        /// writes nothing, and float.TryParse follows the current culture's number format.
        /// </summary>
        private void WriteFloatProperty(CommandItem command)
        {
            var writer = new FloatPropertyWriter();
            writer.Binder = this;
            writer.Value = 0.0f;
            if (HasLinkedProperties() && float.TryParse(ToStringOrEmpty(command.GetCurrentValue()), out writer.Value))
            {
                ForEachLookSettings(writer.Apply);
            }
        }

        /// <summary>
        /// Same as ReadFloatProperty, but reads through GetMaximumValue.
        /// </summary>
        private void ReadScaleProperty(CommandItem command)
        {
            SetHasProperties(command);
            if (HasLinkedProperties())
            {
                var hasValue = false;
                var value = CommonValueFinder.GetCommonValue<float, ILookSettings>(ForEachLookSettings, DelegateCache.Instance.GetMaximumValue, out hasValue);
                if (hasValue)
                {
                    command.SetCurrentValue(value);
                }
                else
                {
                    command.SetCurrentValue(null);
                }
            }
            else
            {
                command.SetCurrentValue(null);
            }
        }

        /// <summary>
        /// Writes a parsed float through MaximumValueBinding under the same parse rules as
        /// WriteFloatProperty.
        /// </summary>
        private void WriteScaleProperty(CommandItem command)
        {
            var binding = new MaximumValueBinding();
            binding.Binder = this;
            binding.Value = 0.0f;
            if (HasLinkedProperties() && float.TryParse(ToStringOrEmpty(command.GetCurrentValue()), out binding.Value))
            {
                ForEachLookSettings(binding.Apply);
            }
        }

        /// <summary>
        /// Integer counterpart of the float readers, reading through GetTickCount.
        /// </summary>
        private void ReadIntegerProperty(CommandItem command)
        {
            SetHasProperties(command);
            if (HasLinkedProperties())
            {
                var hasValue = false;
                var value = CommonValueFinder.GetCommonValue<int, ILookSettings>(ForEachLookSettings, DelegateCache.Instance.GetTickCount, out hasValue);
                if (hasValue)
                {
                    command.SetCurrentValue(value);
                }
                else
                {
                    command.SetCurrentValue(null);
                }
            }
            else
            {
                command.SetCurrentValue(null);
            }
        }

        /// <summary>
        /// int.TryParse rejects fractions, so "4.5" writes nothing, while "4" is applied to each
        /// selected ILookSettings.
        /// </summary>
        private void WriteIntegerProperty(CommandItem command)
        {
            var writer = new IntegerPropertyWriter();
            writer.Binder = this;
            writer.Value = 0;
            if (HasLinkedProperties() && int.TryParse(ToStringOrEmpty(command.GetCurrentValue()), out writer.Value))
            {
                ForEachLookSettings(writer.Apply);
            }
        }

        /// <summary>
        /// Each look provider is created on its first call and cached in its own field, so later
        /// calls return the same list. The providers differ only in the source taken from
        /// ThumbnailSource and in the style command applied when a look is picked.
        /// </summary>
        public IObjectListView CircleGaugeLookProvider()
        {
            return circleGaugeLook ?? (circleGaugeLook = new GaugeLookList(this, ThumbnailSource().CircleGaugeLookProvider, DorvetecCommand.ApplyCircleGaugeStyle));
        }

        public IObjectListView LinearGaugeLookProvider()
        {
            return linearGaugeLook ?? (linearGaugeLook = new GaugeLookList(this, ThumbnailSource().LinearGaugeLookProvider, DorvetecCommand.ApplyLinearGaugeStyle));
        }

        public IObjectListView PieLookProvider()
        {
            return pieLook ?? (pieLook = new GaugeLookList(this, ThumbnailSource().PieLookProvider, DorvetecCommand.ApplyPieStyle));
        }

        public IObjectListView BarLookProvider()
        {
            return barLook ?? (barLook = new GaugeLookList(this, ThumbnailSource().BarLookProvider, DorvetecCommand.ApplyBarStyle));
        }

        public IObjectListView PlotLookProvider()
        {
            return plotLook ?? (plotLook = new GaugeLookList(this, ThumbnailSource().PlotLookProvider, DorvetecCommand.ApplyPlotStyle));
        }

        /// <summary>
        /// Importers registered here make up both the dialog's file filter and the extension search
        /// in ImportModelFile, in registration order.
        /// </summary>
        public void RegisterImporter(IImporterInfo importer)
        {
            outputItems.Add(importer);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void OpenWarehouseLink(CommandItem command)
        {
            // Asks the host to open a fixed web address; without a host nothing happens.
            host?.OpenLink("https://3dwarehouse.sketchup.com/");
        }

        /// <summary>
        /// Lets the user pick a file and imports it with the registered importer that handles its extension.
        /// </summary>
        /// <param name="importAs">Indicates where the data should be imported.</param>
        /// <returns></returns>
        private AnimationTarget ImportModelFile(ImportMode2 importAs)
        {
            // Nothing happens without a host or at least one registered importer. The dialog
            // filter gets one entry per importer, carrying its description and extensions.
            if (host != null && outputItems.Count > 0)
            {
                var filters = new List<FileFilterEntry>();

                foreach (var importerInfo in outputItems)
                {
                    var filter = new FileFilterEntry()
                    {
                        Description = importerInfo.FileDescription,
                        Extensions = importerInfo.FileExtensions,
                    };

                    filters.Add(filter);
                }

                var fileName = host.GetOpenFileName(filters, FileFilterKind.Option3);

                // A null name from the dialog ends the method with no message.
                if (fileName != null)
                {
                    // A file that exists but holds zero bytes is rejected with its own message
                    // before any importer sees it.
                    if (System.IO.File.Exists(fileName) && new System.IO.FileInfo(fileName).Length == 0)
                    {
                        host.NotifyError(string.Format(LocalizedStrings.FileContainsNoData(), fileName), false);
                        return null;
                    }

                    // The failure message is chosen by whether the process is 64-bit and is
                    // formatted with the file name; ImportGeometry may append importer details to
                    // it.
                    string error = string.Format(Environment.Is64BitProcess ? LocalizedStrings.CantImportGeometry() : LocalizedStrings.CantImportGeometry32bit(), fileName);

                    var supported = false;
                    // Path.GetExtension keeps the leading dot, giving ".obj" for "house.obj", so
                    // each registered extension gets a dot in front before NameComparer.A compares
                    // the two.
                    var ext = System.IO.Path.GetExtension(fileName);

                    foreach (var info in outputItems)
                    {
                        foreach (var extStr in info.FileExtensions)
                        {
                            if (NameComparer.A($".{extStr}", ext))
                            {
                                // Each attempt gets a fresh ImporterContext tied to this
                                // controller, so a cancel recorded in one attempt does not carry
                                // over to the next.
                                var getModelFileDirectoryClass = new ImporterContext(this);

                                var importer = info.CreateImporterFor(fileName, getModelFileDirectoryClass);
                                // The first importer that is created wins, and its import result
                                // is returned at once. A null importer with a cancelled context
                                // ends the search silently; otherwise the search goes on through
                                // the remaining extensions and importers, so two importers
                                // claiming the same extension both get a chance.
                                if (importer != null)
                                {
                                    supported = true;
                                    return ImportGeometry(importer, error, importAs);
                                }

                                if (getModelFileDirectoryClass.IsCancelled())
                                {
                                    return null;
                                }
                            }
                        }
                    }

                    // Reaching this point means no importer was produced for the file, so the
                    // failure message is shown.
                    if (!supported)
                    {
                        host.NotifyError(error, false);
                    }
                }
            }

            return null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void ImportAsGeometry(CommandItem command)
        {
            // Compact mode ends in SymbolEditor.CreateSymbolInContext inside ImportGeometry.
            ImportModelFile(ImportMode2.Compact);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void ImportAsSymbol(CommandItem command)
        {
            // Tree mode ends in the active object's CreateAndAddSymbol, and the new symbol becomes
            // the selected model.
            ImportModelFile(ImportMode2.Tree);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        /// <summary>Lets the host process pending application events while a long import runs.</summary>
        private void ProcessAppEvents()
        {
            host.DoApplicationEvents();
        }

        private void ImportAsAnimatedModel(CommandItem command)
        {
            // Detailed mode ends in AddCustomLink on the active link.
            ImportModelFile(ImportMode2.Detailed);
        }

        /// <summary>
        /// Imports another file only to hand back its target, as the import form does when it adds
        /// that file's animations to the geometry it shows (Grid mode neither prompts nor inserts).
        /// </summary>
        private AnimationTarget GetToolForView()
        {
            // Passed to each AnimationTarget as its animation source, so asking a target for a
            // source starts a new file import in Grid mode.
            return ImportModelFile(ImportMode2.Grid);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void RefreshLayerVisibility(CommandItem command)
        {
            // Only sets the command's enabled state, through SetLayerFromFilter.
            SetLayerFromFilter(command);
        }

        /// <summary>
        /// Imports geometry with the given importer.
        /// </summary>
        /// <param name="importer">The importer used.</param>
        /// <param name="error">The error message if errors are found during the import.</param>
        /// <param name="importAs">Indicates where the data should be imported.</param>
        /// <returns></returns>
        private AnimationTarget ImportGeometry(IGraphicsImporter importer, string error, ImportMode2 importAs)
        {
            // Placeholder result, replaced by the importer's result inside the progress scope.
            var result = new ImportResult(null, null, null);

            // The progress notification is disposed as soon as Import returns, before any check
            // below. Import runs outside the try block further down, so an exception from it goes
            // to the caller.
            using (var progress = host.CreateProgressNotification())
            {
                // The importer calls ProcessAppEvents through this action while it works.
                importer.DoEventsAction = ProcessAppEvents;
                result = importer.Import(progress);
            }

            // No data means failure. The importer's ErrorText, when present, is appended through
            // the AdditionalImportInformation format before the message is shown, and null is
            // returned.
            if (result.Data == null)
            {
                if (result.ErrorText != null)
                {
                    error += string.Format(LocalizedStrings.AdditionalImportInformation(), result.ErrorText);
                }

                host.NotifyError(error, false);
            }
            else
            {
                // Non-blank InformationText is shown as a notice, and the import continues.
                if (!string.IsNullOrWhiteSpace(result.InformationText))
                {
                    host.NotifyInformation(result.InformationText, false);
                }

                try
                {
                    // Totals vertices and indices over every buffer, opening and disposing each
                    // piece's data in turn; null buffers count as zero.
                    var vertexCount = 0;
                    var indexCount = 0;

                    if (result.Data.Buffers != null)
                    {
                        foreach (var piece in result.Data.Buffers)
                        {
                            using (var data = piece.OpenData())
                            {
                                vertexCount += data.NumVertices;
                                indexCount += data.NumIndices;
                            }
                        }
                    }

                    // The size estimate is the vertex count times PNTCVert.ByteSize plus two bytes
                    // per index, so 500,000 indices add 1,000,000 bytes. Above maxBufferBytes the
                    // user is asked, with the size in whole megabytes rounded down (3,500,000
                    // bytes shows as 3), and a no answer abandons the import with null.
                    var vertexBytes = vertexCount * AldaLix.PNTCVert.ByteSize;
                    var indexBytes = indexCount * 2;

                    var totalBytes = vertexBytes + indexBytes;
                    if (totalBytes > maxBufferBytes)
                    {
                        var megabytes = (int)(totalBytes / 1048576.0);
                        if (!host.AskYesNoQuestion(string.Format(LocalizedStrings.AskImportLargeGeometry(), megabytes)))
                        {
                            return null;
                        }
                    }

                    // Bone counts are read before PrepareImported and decide whether ReduceBones
                    // runs, and the count is read again after a reduction. For example, 300 bones
                    // reduced to 200 keep their animations, while 300 reduced to 260 trigger the
                    // notice below with 260.
                    var boneCount = result.Data != null ? result.Data.GetBoneCount() : 0;
                    var backfaceBoneCount = result.BackfaceData != null ? result.BackfaceData.GetBoneCount() : 0;

                    result.Data.PrepareImported();

                    if (boneCount > 255)
                    {
                        result.Data.ReduceBones();
                        boneCount = result.Data != null ? result.Data.GetBoneCount() : 0;
                    }

                    if (backfaceBoneCount > 255)
                    {
                        result.BackfaceData.ReduceBones();
                        backfaceBoneCount = result.BackfaceData != null ? result.BackfaceData.GetBoneCount() : 0;
                    }

                    // The notice reports the larger of the two counts, and animations are removed
                    // from both the data and the backface data even when only one is over 255.
                    if (boneCount > 255 || backfaceBoneCount > 255)
                    {
                        host.NotifyInformation(string.Format("This object was imported with {0} animation bones. We only support up to 255 bones. Animations have therefore been removed.", Math.Max(boneCount, backfaceBoneCount)), false);

                        result.Data?.RemoveAnimation();
                        result.BackfaceData?.RemoveAnimation();
                    }

                    // The target holds result.Data and result.BackfaceData, the same objects the
                    // switch below creates the symbol from. It also receives GetToolForView so the
                    // import form can pull animations from another file.
                    var target = new AnimationTarget(result.Data, result.BackfaceData, result.Name, result.Description, GetToolForView, this);

                    ((SceneView)target.GetPreview()).SetEditorContext(this);

                    // Grid mode returns the target without prompting or creating anything, and a
                    // false PromptForImport also returns it uncreated. Creation reads scale,
                    // rotation, name and description from the target after the prompt, and
                    // includes backface data only when UsesBackface is true.
                    if (importAs != ImportMode2.Grid && host.PromptForImport(target))
                    {
                        switch (importAs)
                        {
                            case ImportMode2.Compact:
                                SymbolEditor.CreateSymbolInContext(result.Data, target.UsesBackface() ? result.BackfaceData : null, GetProjectContext().A().bz(), target.GetScale(), target.GetRotation(), target.GetName(), target.GetDescription(), GetServices());
                                break;
                            case ImportMode2.Detailed:
                                GetActiveLink().AddCustomLink(result.Data, target.UsesBackface() ? result.BackfaceData : null, GetProjectContext().A().bz(), target.GetScale(), target.GetRotation(), target.GetName(), target.GetDescription());
                                break;
                            case ImportMode2.Tree:
                                SetSelectedModel(GetActiveObject().CreateAndAddSymbol(result.Data, target.UsesBackface() ? result.BackfaceData : null, GetProjectContext().A().bz(), target.GetScale(), target.GetRotation(), target.GetName(), target.GetDescription()), null);
                                break;
                        }
                    }

                    return target;
                }
                catch (System.Exception ex)
                {
                    // An exception from the size checks, preparation or creation is reported
                    // through the ErrorImportingGeometry message with the exception's text, and
                    // null is returned.
                    if (host != null)
                    {
                        host.NotifyError(string.Format(LocalizedStrings.ErrorImportingGeometry(), ex.Message), false);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Geometry sources are kept in registration order; ImportRegisteredGeometry uses only the
        /// first one.
        /// </summary>
        public void RegisterGeometrySource(IGeometrySource2 geometrySource)
        {
            outputLines.Add(geometrySource);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void SetGeometrySourcesAvailable(CommandItem command)
        {
            // Visible only when at least one geometry source is registered; the enabled state
            // comes from the can-draw state.
            SetCanDrawState(command);
            command.SetVisible(outputLines.Count > 0);
        }

        /// <summary>
        /// Import the geometry.
        /// </summary>
        /// <param name="importAs">Where the data should be imported.</param>
        private void ImportRegisteredGeometry(ImportMode2 importAs)
        {
            // Asks the first registered source for an importer under a progress notification. A
            // null importer ends the method silently; otherwise ImportGeometry runs with the
            // linked-geometry failure message, and its returned target is not kept.
            if (outputLines.Count > 0)
            {
                IGraphicsImporter geom = null;

                using (var progress = host.CreateProgressNotification())
                {
                    geom = outputLines[0].GetGeometry(progress);
                }

                if (geom != null)
                {
                    ImportGeometry(geom, LocalizedStrings.CantImportLinkedGeometry(), importAs);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void ImportRegisteredAsGeometry(CommandItem command)
        {
            ImportRegisteredGeometry(ImportMode2.Compact);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void ImportRegisteredAsSymbol(CommandItem command)
        {
            ImportRegisteredGeometry(ImportMode2.Tree);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void ImportRegisteredAsAnimatedModel(CommandItem command)
        {
            ImportRegisteredGeometry(ImportMode2.Detailed);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void RefreshLayerVisibilityCommand(CommandItem command)
        {
            RefreshLayerVisibility(command);
        }

        /// <summary>
        /// True whenever GetSymbolViews returns something.
        /// </summary>
        private bool HasParentPanel()
        {
            return GetSymbolViews() != null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void UpdateSelectionState(CommandItem command)
        {
            // Takes the project-loaded state first, then forces the command visible and available.
            // When GetEngine().aK() is false, the command is hidden, made unavailable and
            // disabled, whatever the earlier steps set.
            UpdateProjectLoadedState(command);

            command.SetAvailable(true);
            command.SetVisible(true);

            if (!GetEngine().aK())
            {
                command.SetVisible(false);
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void UpdateSelectionStateCommand(CommandItem command)
        {
            // Identical to UpdateSelectionState, step for step.
            UpdateProjectLoadedState(command);

            command.SetAvailable(true);
            command.SetVisible(true);

            if (!GetEngine().aK())
            {
                command.SetVisible(false);
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void RegisterUndoAction(CommandItem command)
        {
            // Executes a new ListCreateCommand, built from the project context's A, through HUX.
            GetProjectContext().HUX.Execute(new ListCreateCommand(GetProjectContext().A()));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first call with the project context's A()?.bz(), which is null when A() gives
        /// null, and cached afterwards.
        /// </summary>
        public IObjectListView ResourceLookProvider()
        {
            if (resourceLook == null)
            {
                resourceLook = new ProjectObjectList(this, GetProjectContext().A()?.bz());
            }

            return resourceLook;
        }

        /// <summary>
        /// Same lazy pattern; the SynchronizedListView wrapping a CatalogPicker is the object
        /// cached and returned.
        /// </summary>
        public IObjectListView StaticLookProvider()
        {
            if (auxPanel == null)
            {
                auxPanel = new SynchronizedListView(new CatalogPicker(this, GetProjectContext().A()?.bz()));
            }

            return auxPanel;
        }

        /// <summary>
        /// With the external view active, the symbol replaces the one that view shows; otherwise it
        /// is placed on the active object, and with neither nothing happens.
        /// </summary>
        internal void ShowModel(SymbolDefinition symbol, string name)
        {
            if (ThumbnailView() != null)
            {
                ThumbnailView().ChangeShownSymbol(symbol, name);
            }
            else if (GetActiveObject() != null)
            {
                GetActiveObject().PlaceSymbol(symbol, name);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void SetSelectedThumbnail(CommandItem command)
        {
            // Shows overlayImage, the 32 by 32 image SetSelectedModel last built, as the command's
            // value.
            SetCanDrawState(command);
            command.SetCurrentValue(overlayImage);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void RefreshSelectedModel(CommandItem command)
        {
            // Places the last selected model again, with its look name, through TryReplaceModel;
            // before any model has been selected nothing happens.
            if (pendingSelection != null)
            {
                TryReplaceModel(pendingSelection, pendingName);
            }
        }

        /// <summary>
        /// Loads the thumbnail for the specified symbol.
        /// </summary>
        /// <param name="symbol"></param>
        private void SetSelectedModel(SymbolDefinition symbol, string thumbnailName)
        {
            // Work happens only when the symbol reference or the look name differs from the cached
            // pair, so repeated calls with the same pair keep the existing image; a null symbol
            // clears it.
            if (!ReferenceEquals(pendingSelection, symbol) || pendingName != thumbnailName)
            {
                pendingSelection = symbol;
                pendingName = thumbnailName;

                overlayImage = null;

                if (pendingSelection != null)
                {
                    SymbolLook look = null;

                    // A named look supplies the image when the symbol has one with that name, and
                    // a null or unknown name falls back to the symbol's own thumbnail. Either way
                    // the 128 by 128 image is shrunk to 32 by 32, and a null image leaves
                    // overlayImage null.
                    if (pendingName != null)
                    {
                        look = pendingSelection.FindLook(pendingName);
                    }

                    if (look == null)
                    {
                        var image = symbol.GetOrCreateThumbnail(ThumbnailSource(), 128, 128);

                        if (image != null)
                        {
                            overlayImage = image.GetThumbnailImage(32, 32, null, IntPtr.Zero);
                        }
                    }
                    else
                    {
                        var image = look.GetImage(ThumbnailSource(), 128, 128);

                        if (image != null)
                        {
                            overlayImage = image.GetThumbnailImage(32, 32, null, IntPtr.Zero);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the currently-highlighted symbol(s) with the specified symbol.
        /// </summary>
        internal void TryReplaceModel(SymbolDefinition symbol, string name)
        {
            // Success records the symbol and name as the selected model, which refreshes the
            // overlay image; failure shows the CantPlaceSymbol notice. Without an active object
            // nothing happens.
            if (GetActiveObject() != null)
            {
                if (GetActiveObject().TryPlaceSymbol(symbol, name))
                {
                    SetSelectedModel(symbol, name);
                }
                else
                {
                    host.NotifyInformation(LocalizedStrings.CantPlaceSymbol(), false);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void ApplyCurrentSetting(CommandItem command)
        {
            // Passes the active scenario to ExportItemToFile and ignores the command.
            ExportItemToFile(GetActiveScenario());
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public IObjectListView SymbolResourceLook()
        {
            // Both symbol list views are created on first call around a new location from the host
            // and cached, so later calls return the same instance.
            if (summaryView == null)
            {
                summaryView = new SymbolResourceList(this, host.CreateSymbolResourceLocation());
            }

            return summaryView;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public IObjectListView SymbolLocationLook()
        {
            if (layoutSettings == null)
            {
                layoutSettings = new PlanSelectionList(this, host.CreateSymbolResourceLocation());
            }

            return layoutSettings;
        }

        /// <summary>
        /// Resolves a catalog symbol to one in the project before acting on it. A symbol already
        /// present by unique id is used as is; otherwise a local copy made through an archive is
        /// added to the project's symbol list marked Loaded, and that added entry is passed on.
        /// Nothing happens without GetActiveView2(), and a null copy does nothing.
        /// </summary>
        private void ApplyModelWithAction(SymbolDefinition symbol, string thumbnailName, Action<SymbolDefinition, string> updateSymbol)
        {
            var icon = GetProjectContext().A().bz().FindByUniqueId(symbol);

            if (GetActiveView2() != null)
            {
                if (icon != null)
                {
                    updateSymbol(icon, thumbnailName);
                }
                else
                {
                    var tempSymbol = CopyModelThroughArchive(symbol);

                    if (tempSymbol != null)
                    {
                        icon = GetProjectContext().A().bz().Add(tempSymbol, SymbolList.InsertOrigin.Loaded);
                        updateSymbol(icon, thumbnailName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the given symbol to a temporary file and reads it back, so that a true local copy of the symbol exists.
        /// </summary>
        /// <param name="symbol"></param>
        private SymbolDefinition CopyModelThroughArchive(SymbolDefinition symbol)
        {
            // Writes the symbol to a temporary ".zip" file and reads it back into a new
            // SymbolDefinition. The write stream's using block closes it before the read stream
            // opens. The ".zip" suffix is the name GetFactoryForFileName sees; a null factory
            // skips that step, leaving the returned symbol as constructed. The temporary file is
            // removed before returning.
            using (host?.NotifyInLongOperation())
            {
                // The host supplies the temporary name; an empty result stops with null before any
                // file is written.
                var fileName = host?.GetTemporaryFileName(FileDialogMode.Option7) + ".zip";
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                using (var stream = host.CreateWriteStream(fileName))
                {
                    var factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName);
                    if (factory != null)
                    {
                        symbol.WriteContainer(stream, factory);
                    }
                }

                var temp = new SymbolDefinition(GetServices());

                using (var stream = host.CreateReadStream(fileName))
                {
                    var factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName);
                    if (factory != null)
                    {
                        temp.ReadContainer(stream, factory, GetServices(), false);
                    }
                }

                host.RemoveTemporaryFile(fileName);

                return temp;
            }
        }

        /// <summary>
        /// Resolves the symbol into the project, then shows or places it through ShowModel.
        /// </summary>
        internal void OpenModel(SymbolDefinition symbol, string name)
        {
            ApplyModelWithAction(symbol, name, ShowModel);
        }

        /// <summary>
        /// Forwards the symbol to SelectScenario.
        /// </summary>
        internal void EditModel(SymbolDefinition symbol) => SelectScenario(symbol);

        /// <summary>
        /// Resolves the symbol into the project, then places it through TryReplaceModel, which also
        /// makes it the selected model when placement succeeds.
        /// </summary>
        internal void OpenModelCopy(SymbolDefinition symbol, string name)
        {
            ApplyModelWithAction(symbol, name, TryReplaceModel);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void SetLayerFromFilter(CommandItem command)
        {
            // Starts disabled and is enabled only when the Facility view is active, the selection
            // has items and the selection's A accepts IsNotLinkedTarget; the Alt version below
            // uses IsLinkedTarget instead.
            command.SetEnabled(false);
            if (IsModelViewActive(ModelViewType.Facility) && GetActiveNode().GetProject().GetSelection().HasItems())
            {
                if (GetActiveNode().GetProject().GetSelection().A(DelegateCache.Instance.IsNotLinkedTarget))
                {
                    command.SetEnabled(true);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void SetLayerFromFilterAlt(CommandItem command)
        {
            command.SetEnabled(false);
            if (IsModelViewActive(ModelViewType.Facility) && GetActiveNode().GetProject().GetSelection().HasItems())
            {
                if (GetActiveNode().GetProject().GetSelection().A(DelegateCache.Instance.IsLinkedTarget))
                {
                    command.SetEnabled(true);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031: Do not catch general exception types", Justification = "<Pending>")]
        private bool HasSelectedModel()
        {
            // True only when resolved view content exists, its selection is non-empty and the
            // selection's A accepts IsLinkedTargetChecked. Unlike the gauge tests, this reads the
            // selection through ResolvedViewContent.C() rather than the active node.
            if (ResolvedViewContent != null)
            {
                if (ResolvedViewContent.C().GetSelection().HasItems())
                {
                    if (ResolvedViewContent.C().GetSelection().A(DelegateCache.Instance.IsLinkedTargetChecked))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031: Do not catch general exception types", Justification = "<Pending>")]
        private void ForEachChartSettings(Action<ChartSettings> action)
        {
            // Like the gauge loops, but draws items from the resolved view content and visits each
            // ChartSettings inside one HUX scope.
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                if (ResolvedViewContent != null)
                {
                    ResolvedViewContent.C().GetSelection().ForEach(item =>
                    {
                        if (item is ChartSettings settings)
                        {
                            action.Invoke(settings);
                        }
                    });
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public void ReadSelectedModelFlag(CommandItem command)
        {
            // Starts disabled with the value false. With a qualifying selection the command is
            // enabled and made visible, and it shows the common IsCopyable value, or null when the
            // finder reports none.
            command.SetEnabled(false);
            command.SetCurrentValue(false);

            if (HasSelectedModel())
            {
                command.SetEnabled(true);
                command.SetVisible(true);

                var hasValue = false;
                var value = CommonValueFinder.GetCommonValue<bool, ChartSettings>(ForEachChartSettings, DelegateCache.Instance.IsCopyable, out hasValue);

                if (hasValue)
                {
                    command.SetCurrentValue(value);
                }
                else
                {
                    command.SetCurrentValue(null);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public void ToggleSelectedModelFlag(CommandItem command)
        {
            // Flips the common flag: Animate starts true and, when the finder reports a common
            // value, becomes its negation, so a common true becomes false and a common false
            // becomes true. Without a reported value it stays true, and each selected
            // ChartSettings then receives the same value through Apply.
            var binding = new AnimateParkingBinding();
            binding.Binder = this;
            if (HasSelectedModel())
            {
                binding.Animate = true;
                var hasValue = false;
                var value = CommonValueFinder.GetCommonValue<bool, ChartSettings>(ForEachChartSettings, DelegateCache.Instance.IsCopyableFlag, out hasValue);
                if (hasValue)
                {
                    binding.Animate = !value;
                }

                ForEachChartSettings(binding.Apply);
            }
        }

        /// <summary>
        /// Check-state handler for one merge type. The command's value is the common result of
        /// MergeTypeFilter.Matches over the selected charts, or null when none is reported; without
        /// a qualifying selection the command is disabled and false. MergeNodeLinks and
        /// ClearNodeLinks call it with Merge and None.
        /// </summary>
        private void SetNodeLinkMergeMode(CommandItem command, NodeLinkMergeType mergeType)
        {
            var filter = new MergeTypeFilter();
            filter.MergeType = mergeType;

            command.SetEnabled(false);
            command.SetCurrentValue(false);

            if (HasSelectedModel())
            {
                command.SetEnabled(true);
                command.SetVisible(true);

                var hasValue = false;
                var value = CommonValueFinder.GetCommonValue<bool, ChartSettings>(ForEachChartSettings, filter.Matches, out hasValue);

                if (hasValue)
                {
                    command.SetCurrentValue(value);
                }
                else
                {
                    command.SetCurrentValue(null);
                }
            }
        }

        /// <summary>
        /// Applies mergeType to each selected ChartSettings through MergeTypeBinding; the wrappers
        /// below pass Merge or None.
        /// </summary>
        private void ApplyNodeLinkMerge(CommandItem command, NodeLinkMergeType mergeType)
        {
            var binding = new MergeTypeBinding();
            binding.Binder = this;
            binding.MergeType = mergeType;
            if (HasSelectedModel())
            {
                ForEachChartSettings(binding.Apply);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public void MergeNodeLinks(CommandItem command)
        {
            SetNodeLinkMergeMode(command, NodeLinkMergeType.Merge);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public void MergeNodeLinksCommand(CommandItem command)
        {
            ApplyNodeLinkMerge(command, NodeLinkMergeType.Merge);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public void ClearNodeLinks(CommandItem command)
        {
            SetNodeLinkMergeMode(command, NodeLinkMergeType.None);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public void ClearNodeLinksCommand(CommandItem command)
        {
            ApplyNodeLinkMerge(command, NodeLinkMergeType.None);
        }

        /// <summary>
        /// Gets a memory stream from a passed Stream
        /// </summary>
        /// <param name="streamFunc">Obtains the stream that needs to be evaluated.</param>
        /// <returns>A MemoryStream from the Stream that is passed in.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
        public static System.IO.MemoryStream CopyStreamToMemory(StreamFactory streamFunc)
        {
            // Reads the source in 1024-byte chunks until Read returns 0, so a stream that returns
            // short reads is still copied completely; 2,500 bytes arrive as 1,024, 1,024 and 452.
            // The factory's stream is disposed after copying, and the returned MemoryStream is
            // built over the collected array and starts at position 0.
            byte[] bytes = null;

            using (var memory = new System.IO.MemoryStream())
            {
                using (var source = streamFunc())
                {
                    var buffer = new byte[1024];
                    int read;

                    do
                    {
                        read = source.Read(buffer, 0, buffer.Length);
                        if (read > 0)
                        {
                            memory.Write(buffer, 0, read);
                        }
                    }
                    while (read > 0);
                }

                bytes = memory.ToArray();
            }

            return new System.IO.MemoryStream(bytes);
        }

        #endregion
    }
}

namespace App.ListViews
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using AgentPopulations;
    using AldaLix;
    using App.Drawing;
    using global::Commands;
    using Displays;
    using Presentation;

    /// <summary>
    /// An imported geometry waiting to be placed: its data, optional backface data, name and
    /// description, and a preview scene holding it once, whose size and rotation are the ones the
    /// symbol is created with. The import form edits it; the controller reads it back.
    /// </summary>
    internal sealed class AnimationTarget
    {
        /// <summary>
        /// The imported geometry and its optional backface geometry, the same objects the
        /// controller creates the symbol from; StandUp rotates them in place.
        /// </summary>
        private readonly PenStyle data;
        private readonly PenStyle backfaceData;
        /// <summary>
        /// Callback that imports another file; when it is null, GetAnimationSource returns null.
        /// </summary>
        private readonly Func<AnimationTarget> getAnimationSource;
        /// <summary>
        /// The preview's own scene container, holding the single graphic built from data.
        /// </summary>
        private readonly GraphicsContainer container;
        /// <summary>
        /// The shown graphic; its width, length, height and rotation are what the getters and
        /// setters below read and write.
        /// </summary>
        private readonly RectangleGraphic graphic;
        private readonly ImportPreview preview;
        private string name;
        private string description;
        private bool useBackface;

        public AnimationTarget(PenStyle data, PenStyle backfaceData, string name, string description, Func<AnimationTarget> getAnimationSource, ProjectController controller)
        {
            this.data = data;
            this.backfaceData = backfaceData;
            this.name = name;
            this.description = description;
            this.getAnimationSource = getAnimationSource;
            // Backface data, when the import gave some, is used until the user turns it off.
            this.useBackface = backfaceData != null;
            // The container gets null and the controller's services; the preview below is built
            // over it and the graphic.
            this.container = new GraphicsContainer(null, controller.GetServices());
            // The graphic is built at the origin at scale 1.0 from data only; backface data does
            // not go into the preview graphic.
            this.graphic = this.container.CreateGeometry(Vector3.ZERO, 1.0, data, true);
            this.preview = new ImportPreview(this.container, this.graphic, data);
        }

        /// <summary>The preview scene showing the geometry.</summary>
        public ImportPreview GetPreview() => preview;

        /// <summary>Another file imported on request, whose animations can be added to this one; null when none.</summary>
        public AnimationTarget GetAnimationSource() => getAnimationSource != null ? getAnimationSource() : null;

        /// <summary>The animations of the geometry; null without a skeleton.</summary>
        public AnimationClip[] GetAnimationClips() => data != null && data.HtT != null ? data.HtT.Animations() : null;

        /// <summary>The bind pose the animations are recorded against; null without a skeleton.</summary>
        public SkeletonBonePosition[] GetBindPose() => data != null ? data.BoneBindingPose : null;

        /// <summary>Size along the X axis.</summary>
        public float GetWidth() => (float)graphic.Width;

        public void SetWidth(float width) => graphic.Width = width;

        /// <summary>Size along the Z axis.</summary>
        public float GetLength() => (float)graphic.Length;

        public void SetLength(float length) => graphic.Length = length;

        /// <summary>Size along the Y axis.</summary>
        public float GetHeight() => (float)graphic.GetScaledHeight();

        /// <summary>
        /// Height goes through the graphic's scaled height, while width and length are plain
        /// properties.
        /// </summary>
        public void SetHeight(float height) => graphic.SetScaledHeight(height);

        /// <summary>The rotation, in radians.</summary>
        public double GetRotation() => graphic.Rotation;

        public void SetRotation(double rotation) => graphic.Rotation = rotation;

        /// <summary>The scale the geometry is shown and created at.</summary>
        public double GetScale() => graphic.GetScale();

        /// <summary>The symbol name.</summary>
        public string GetName() => name;

        public void SetName(string value) => name = value;

        /// <summary>The symbol description.</summary>
        public string GetDescription() => description;

        public void SetDescription(string value) => description = value;

        /// <summary>Whether the backface data goes into the symbol.</summary>
        public bool UsesBackface() => useBackface && backfaceData != null;

        /// <summary>
        /// Turning this on has no effect without backface data, since UsesBackface also requires
        /// it.
        /// </summary>
        public void SetUseBackface(bool value) => useBackface = value;

        /// <summary>Whether there is backface data to use.</summary>
        public bool HasBackface() => backfaceData != null;

        /// <summary>Stands the geometry up by turning it a quarter turn about the X axis (the form's standup-X command).</summary>
        public void StandUpAboutX() => StandUp(Vector3.UNIT_X);

        /// <summary>Stands the geometry up by turning it a quarter turn about the Z axis (the form's standup-Z command).</summary>
        public void StandUpAboutZ() => StandUp(Vector3.UNIT_Z);

        /// <summary>
        /// Builds a 90-degree quaternion about the axis, rotates the data and the backface data by
        /// it in place, then resets the graphic's definition so the preview shows the turned
        /// geometry. Four calls about the same axis make a full turn.
        /// </summary>
        private void StandUp(Vector3 axis)
        {
            Quaternion turn = default(Quaternion);
            turn.FromAngleAxis(new Radian(new Degree(90.0)), axis);
            data?.Rotate(turn);
            backfaceData?.Rotate(turn);
            graphic.SetDefinition(data);
        }

        /// <summary>The vertex and triangle counts of the geometry, for the status line.</summary>
        public string GetVertexAndTriangleCounts()
        {
            // The index count is divided by 3 with integer division, so 36 indices report 12
            // triangles, and so do 37. Each piece's data is opened and disposed in turn.
            var vertices = 0;
            var indices = 0;
            if (data != null && data.Buffers != null)
            {
                foreach (var piece in data.Buffers)
                {
                    using (var pieceData = piece.OpenData())
                    {
                        vertices += pieceData.NumVertices;
                        indices += pieceData.NumIndices;
                    }
                }
            }

            return string.Format(CultureInfo.CurrentCulture, "{0} vertices, {1} triangles", vertices, indices / 3);
        }

        /// <summary>
        /// The preview scene of an imported geometry: the view options of a scene view and the
        /// geometry's animations, one of which the shown graphic plays.
        /// </summary>
        internal sealed class ImportPreview : DrawingViewBase
        {
            /// <summary>
            /// The clip chosen in the form; it plays only when PlaySelectedAnimation runs.
            /// </summary>
            private readonly RectangleGraphic graphic;
            private readonly PenStyle data;
            private AnimationClip selected;

            public ImportPreview(GraphicsContainer container, RectangleGraphic graphic, PenStyle data) : base(container)
            {
                this.graphic = graphic;
                this.data = data;
            }

            /// <summary>
            /// These short members pass through to the DrawingViewBase view options: e and aa set
            /// and get the size hint, F and aB the direction hint, aH calls FrameAll, and w returns
            /// GetOrientation.
            /// </summary>
            public void e(bool value) => SetSizeHint(value);

            public bool aa() => GetSizeHint();

            public void F(bool value) => SetDirectionHint(value);

            public bool aB() => GetDirectionHint();

            public void aH() => FrameAll();

            public EvlaRex.DisplayOrientation w() => GetOrientation();

            /// <summary>Whether the geometry has animations.</summary>
            public bool HasAnimations() => data != null && data.HasAnimation();

            /// <summary>
            /// Whether the geometry has no skeleton, so that its bones and animations cannot be
            /// edited (adding, removing, reordering and re-posing all need one).
            /// </summary>
            public bool HasNoSkeleton() => data == null || data.HtT == null;

            /// <summary>The geometry's animations.</summary>
            public IEnumerable<AnimationClip> GetAnimations() => data != null && data.HtT != null ? data.HtT.Animations() : Enumerable.Empty<AnimationClip>();

            /// <summary>The animation chosen in the form; null for none.</summary>
            public AnimationClip GetSelectedAnimation() => selected;

            public void SetSelectedAnimation(AnimationClip animation) => selected = animation;

            /// <summary>Plays the chosen animation on the shown graphic.</summary>
            public void PlaySelectedAnimation() => graphic.SetAnimation(selected);

            /// <summary>Stops playing: the graphic shows no animation.</summary>
            public void StopAnimation() => graphic.SetAnimation(null);

            /// <summary>Adds an animation recorded against the given bind pose.</summary>
            public void AddAnimation(AnimationClip animation, SkeletonBonePosition[] positions) => data.HtT.AddAnimation(animation, positions);

            /// <summary>Removes an animation.</summary>
            public void RemoveAnimation(AnimationClip animation) => data.HtT.RemoveAnimation(animation);

            /// <summary>
            /// Sets the length of the chosen animation (the form's animation time); the shown graphic
            /// is rebuilt from the geometry.
            /// </summary>
            public void A(double lengthInSeconds)
            {
                // With no chosen clip the length is not changed; otherwise SetLength updates it
                // and the graphic is rebuilt from data.
                if (selected != null)
                {
                    selected.SetLength(lengthInSeconds);
                    graphic.SetDefinition(data);
                }
            }

            /// <summary>
            /// A clip of the geometry was changed in place (renamed): the shown graphic is rebuilt
            /// from the geometry, whose display plays clips by name.
            /// </summary>
            public void aQ() => graphic.SetDefinition(data);

            /// <summary>Puts the geometry's animations in order of their names; the shown graphic is rebuilt.</summary>
            public void SortAnimationsByName()
            {
                // Passes the clip names, sorted with the current culture's comparer, to
                // FilterAnimations; "walk", "idle" and "run" are passed as "idle", "run", "walk".
                // The graphic is rebuilt afterwards.
                data.HtT.FilterAnimations(data.HtT.Animations().Select(clip => clip.Name).OrderBy(name => name, StringComparer.CurrentCulture).ToArray());
                graphic.SetDefinition(data);
            }

            /// <summary>
            /// Takes the bones' influence off the geometry: the skeleton, its animations and the
            /// pieces' skeletal vertices go, and the geometry stays in its bind pose.
            /// </summary>
            public void RemoveSkeleton()
            {
                // The chosen clip is cleared and playback stopped before the data loses its
                // animation, so the graphic is not left set to a removed clip.
                selected = null;
                graphic.SetAnimation(null);
                data.RemoveAnimation();
                graphic.SetDefinition(data);
            }

            /// <summary>
            /// Squares the bones' orientations in the bind pose: each bone keeps its place and
            /// scale and loses its turn, and every clip is re-expressed against the new pose, as
            /// when a clip's first frame is made the bind pose.
            /// </summary>
            public void ClearBindPoseOrientations()
            {
                // Works on a clone of the bind positions and sets every bone's orientation to
                // identity, leaving places and scales as they were. The pose is applied to the
                // skeleton, then stored as the new bind positions, and the graphic is rebuilt.
                Skeleton skeleton = data.HtT;
                SkeletonBonePosition[] pose = (SkeletonBonePosition[])skeleton.BindingPositions().Clone();
                for (int bone = 0; bone < pose.Length; bone++)
                {
                    pose[bone].Orientation = AldaLix.Quaternion.IDENTITY;
                }
                skeleton.ApplyBindingPose(pose);
                skeleton.SetBindingPositions(pose);
                graphic.SetDefinition(data);
            }

            /// <summary>
            /// Uses every second frame of the clip (the first and last always kept), halving its
            /// frame rate over the same length; the shown graphic is rebuilt.
            /// </summary>
            public void HalveFrameRate(AnimationClip animation)
            {
                animation.KeepEveryNthFrame(2);
                graphic.SetDefinition(data);
            }

            /// <summary>A clip lost its first frame: the shown graphic is rebuilt from the geometry.</summary>
            public void aq() => graphic.SetDefinition(data);

            /// <summary>
            /// Removes the clip's root movement: in every frame that moves the root bone it keeps
            /// the place it has in the first such frame, so the clip no longer carries the object.
            /// </summary>
            public void RemoveRootMovement(AnimationClip animation)
            {
                // Index 0 stands for the root bone here. A frame is skipped when it has no
                // positions, or when its used flags are present and either empty or false for bone
                // 0; a null flag list counts as all bones used. The root position of the first
                // frame not skipped is then written into every later frame not skipped, so roots
                // at (0,0,0), (1,0,0) and (2,0,0) all become (0,0,0).
                AldaLix.SkeletonAnimationFrame[] frames = animation.Frames();
                AldaLix.Vector3? start = null;
                for (int i = 0; i < frames.Length; i++)
                {
                    if (frames[i].Positions == null || frames[i].Positions.Length == 0 || frames[i].PositionsUsed != null && (frames[i].PositionsUsed.Length == 0 || !frames[i].PositionsUsed[0]))
                    {
                        continue;
                    }
                    if (start == null)
                    {
                        start = frames[i].Positions[0].Position;
                    }
                    frames[i].Positions[0].Position = start.Value;
                }
                graphic.SetDefinition(data);
            }

            /// <summary>
            /// Makes the clip's first frame the skeleton's bind pose (bones the frame does not move
            /// keep theirs); every clip is re-expressed against the new pose, as an added clip is.
            /// </summary>
            public void MakeFirstFrameBindPose(AnimationClip animation)
            {
                // Without a skeleton, or for a clip with no frames, nothing changes. Otherwise
                // each bone takes the first frame's position when the frame has an entry for it
                // and either has no used flags or flags that bone. With five bones and a first
                // frame of three entries flagged true, false, true, bones 0 and 2 change while 1,
                // 3 and 4 keep their bind positions.
                Skeleton skeleton = data != null ? data.HtT : null;
                AldaLix.SkeletonAnimationFrame[] frames = animation.Frames();
                if (skeleton == null || frames.Length == 0)
                {
                    return;
                }
                SkeletonBonePosition[] pose = (SkeletonBonePosition[])skeleton.BindingPositions().Clone();
                AldaLix.SkeletonAnimationFrame first = frames[0];
                for (int bone = 0; bone < pose.Length; bone++)
                {
                    if (first.Positions != null && bone < first.Positions.Length && (first.PositionsUsed == null || bone < first.PositionsUsed.Length && first.PositionsUsed[bone]))
                    {
                        pose[bone] = first.Positions[bone];
                    }
                }
                // The new pose is applied before it is stored, and the graphic is rebuilt, in the
                // same order as ClearBindPoseOrientations.
                skeleton.ApplyBindingPose(pose);
                skeleton.SetBindingPositions(pose);
                graphic.SetDefinition(data);
            }
        }
    }
}
