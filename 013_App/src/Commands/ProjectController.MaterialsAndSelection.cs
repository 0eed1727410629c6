/*
 * Drives the editor commands for materials, sky boxes, path decorators, the property grid's
 * current object, collection editors, the error view and the process (step set) view, with the
 * list views that feed them. Imported or library materials, sky boxes and decorators are matched
 * against the project's own sets first, and only a new one is added; the adding happens through
 * the undo manager or by adding to the set directly. Two lazily built UpdateLock objects defer
 * work while held. One keeps only the last requested current object, and the other queues the
 * error-view update and run-time error messages until it is released. Step, rename, exit and
 * breakpoint commands come in Update/Execute pairs that resolve the process panel or connector
 * grid each time they run, and the Update methods set enabled and, often, visible from the same
 * checks. Small nested classes carry one call's state into a later callback, such as an editor
 * closing, an in-place rename or a deferred error report.
 */
using AddInRegistry;
using AgentModel;
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.Caching;
using App.Commands;
using App.Containers;
using App.Drawing;
using App.Edits;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using App.Model2;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Tables;
using App.ViewStates;
using Displays;
using Editing;
using Presentation;
using PropertyGrid;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ValueProviders;
using App.Bindings;
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;
using FragmentSerializer = App.Model2.FragmentSerializer;

namespace Commands
{
	internal sealed partial class ProjectController : IDisposable
	{
		/// <summary>
		/// Returns the imported material, or null when there is no host, no file is chosen, no
		/// project is loaded, the PBR prompt is cancelled or the builder yields nothing. A file
		/// whose extension is not .zip becomes a FileTextureMaterial named after the file. A .zip
		/// is handed to a PBRMaterialBuilder that the user edits in a prompt before it is built.
		/// The new material enters the project through a CollectionAddCommand, so the import can be
		/// undone.
		/// </summary>
		private MaterialBase ImportMaterial()
		{
			if (this.host != null)
			{
				string fileName = this.host.GetOpenFileName(FileDialogMode.Option4, FileFilterKind.Option2);
				if (fileName != null && this.GetProjectContext().GetProject() != null)
				{
					MaterialBase material;
					// The comparison ignores case, so ".ZIP" counts as a zip file. Any other
					// extension, including none, is taken as an image file.
					if (string.Compare(Path.GetExtension(fileName), ".zip", true) != 0)
					{
						int width;
						int height;
						string error;
						// Only the error output is used here. A problem with the image is reported
						// as information and the texture material is still created.
						FileTextureMaterial.TryGetImageSize(fileName, out width, out height, out error);
						if (error != null)
						{
							this.host.NotifyInformation(error, false);
						}
						material = new FileTextureMaterial(fileName, Path.GetFileNameWithoutExtension(fileName));
					}
					else
					{
						// The using block disposes the builder both after Build and on the early
						// return when the prompt is cancelled.
						using (PBRMaterialBuilder pBRMaterialBuilder = new PBRMaterialBuilder(fileName))
						{
							if (!this.host.PromptWithObject(pBRMaterialBuilder, "PBR Material Textures"))
							{
								return null;
							}
							// The progress notification stays open only for the duration of Build.
							using (IProgressReporter progress = this.host.CreateProgressNotification())
							{
								progress.OnProgress(LocalizedStrings.ImportingMaterialNotification(), 0.0);
								material = pBRMaterialBuilder.Build(this.host);
							}
						}
					}
					if (material != null)
					{
						// The same instance that was added is returned, so
						// ExecuteImportAndApplyMaterial applies the project's object and not a
						// copy.
						this.GetProjectContext().UndoManager.Execute(new CollectionAddCommand(this.GetProjectContext().GetProject(), material));
						return material;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Starts from the project-loaded state and then forces the command available and visible.
		/// If the engine does not support materials, the command is hidden, unavailable and
		/// disabled, whatever UpdateProjectLoadedState decided.
		/// </summary>
		private void UpdateImportMaterial(CommandItem command)
		{
			this.UpdateProjectLoadedState(command);
			command.SetAvailable(true);
			command.SetVisible(true);
			if (!this.GetEngine().SupportsMaterials())
			{
				command.SetVisible(false);
				command.SetAvailable(false);
				command.SetEnabled(false);
			}
		}

		private void ExecuteImportMaterial(CommandItem command)
		{
			this.ImportMaterial();
		}

		/// <summary>
		/// Does nothing without an active view. host may be null, in which case the
		/// null-conditional yields null, and a using statement accepts a null resource. The
		/// material is applied only when the import returned one.
		/// </summary>
		private void ExecuteImportAndApplyMaterial(CommandItem command)
		{
			if (this.GetActiveView2() != null)
			{
				using (this.host?.NotifyInLongOperation())
				{
					MaterialBase material = this.ImportMaterial();
					if (material != null)
					{
						this.ApplyMaterial(material);
					}
				}
			}
		}

		/// <summary>
		/// The view is created on the first call and bound to the MaterialSet of the project loaded
		/// at that moment, or to null if none is loaded. Later calls return the same instance.
		/// </summary>
		private IObjectListView GetProjectMaterialsView()
		{
			if (this.dockPanel == null)
			{
				this.dockPanel = new SynchronizedListView(new ProjectMaterialSelector(this, this.GetProjectContext().GetProject()?.MaterialSet));
			}
			return this.dockPanel;
		}

		public IObjectListView ProjectMaterialsView()
		{
			return this.GetProjectMaterialsView();
		}

		/// <summary>
		/// Created once, on the first call. host must be non-null then, since it is dereferenced
		/// without a check.
		/// </summary>
		public IObjectListView MaterialLibraryView()
		{
			if (this.exportOptions == null)
			{
				this.exportOptions = new MaterialResourceLoader(this, this.host.CreateMaterialResourceLocation());
			}
			return this.exportOptions;
		}

		/// <summary>
		/// The comparison is by reference, and the casts to object keep any overloaded equality out
		/// of it. The 32×32 thumbnail is rebuilt only when the material actually changes. Setting
		/// null clears both the material and the badge that UpdateApplyCurrentMaterial shows on the
		/// command.
		/// </summary>
		private void SetCurrentMaterial(MaterialBase material)
		{
			if ((object)this.zoomPolicy != (object)material)
			{
				this.zoomPolicy = material;
				this.badgeImage = null;
				if (this.zoomPolicy != null)
				{
					this.badgeImage = this.zoomPolicy.GetOrCreateThumbnail(this.ThumbnailSource(), 32, 32);
				}
			}
		}

		/// <summary>
		/// A null material leaves the current material unchanged but is still passed to
		/// StartMaterialPaint on the active view.
		/// </summary>
		internal void ApplyMaterial(MaterialBase material)
		{
			if (material != null)
			{
				this.SetCurrentMaterial(material);
			}
			if (this.GetActiveView2() != null)
			{
				this.GetActiveView2().StartMaterialPaint(material);
			}
		}

		/// <summary>
		/// If the project already holds an equivalent material (as MaterialSet.Find reports), that
		/// one is applied. Otherwise the material is cloned through FragmentSerializer, and the
		/// clone is applied and then added, so the project owns its own copy. Without an active
		/// view nothing is applied or added. The project must be loaded, because GetProject() is
		/// dereferenced before the view check.
		/// </summary>
		internal void ApplyProjectMaterial(MaterialBase material)
		{
			MaterialBase existing = this.GetProjectContext().GetProject().MaterialSet.Find(material);
			if (this.GetActiveView2() != null)
			{
				if (existing != null)
				{
					this.ApplyMaterial(existing);
					return;
				}
				material = FragmentSerializer.CloneMaterial(material, this.GetServices());
				this.ApplyMaterial(material);
				this.GetProjectContext().GetProject().MaterialSet.Add(material);
			}
		}

		/// <summary>
		/// The badge thumbnail becomes the command's current value, so the command can display the
		/// current material's image.
		/// </summary>
		private void UpdateApplyCurrentMaterial(CommandItem command)
		{
			this.QueryEditorActive(command);
			command.SetCurrentValue(this.badgeImage);
		}

		private void ExecuteApplyCurrentMaterial(CommandItem command)
		{
			if (this.zoomPolicy != null)
			{
				this.ApplyMaterial(this.zoomPolicy);
			}
		}

		/// <summary>
		/// The value starts false, and SetLayerFromFilter then sets the command state. The check
		/// can only disable the command. It requires an active node whose selection is a single
		/// ChartSettings wrapping a VolumetricEntityElement. The flag is read only when the command
		/// is still enabled after these steps.
		/// </summary>
		private void UpdateShowFlowShape(CommandItem command)
		{
			command.SetCurrentValue(false);
			this.SetLayerFromFilter(command);
			if (this.GetActiveNode() == null || !this.GetActiveNode().GetProject().GetSelection().IsSingle() || !(this.GetActiveNode().GetProject().GetSelection().GetFirst() is ChartSettings) || !((this.GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings).GetElement() is VolumetricEntityElement))
			{
				command.SetEnabled(false);
			}
			if (command.IsEnabled())
			{
				ChartSettings settings = this.GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings;
				command.SetCurrentValue(settings.GetShowFlowShape());
			}
		}

		private void ExecuteToggleShowFlowShape(CommandItem command)
		{
			// This is the same guard as UpdateShowFlowShape, repeated because the command can be
			// executed without a fresh update.
			if (this.GetActiveNode() == null || !this.GetActiveNode().GetProject().GetSelection().IsSingle() || !(this.GetActiveNode().GetProject().GetSelection().GetFirst() is ChartSettings) || !((this.GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings).GetElement() is VolumetricEntityElement))
			{
				return;
			}
			ChartSettings settings = this.GetActiveNode().GetProject().GetSelection().GetFirst() as ChartSettings;
			// Records an undoable change named "show flow shape" from the current value to its
			// negation, with DelegateCache.Instance.SetNodeLinkIncluded passed as the setter that
			// applies the value.
			this.GetProjectContext().UndoManager.ChangeValue<bool, ChartSettings>(settings, "show flow shape", settings.GetShowFlowShape(), !settings.GetShowFlowShape(), DelegateCache.Instance.SetNodeLinkIncluded);
		}

		/// <summary>
		/// Created on first use, like the material library. host must be non-null then.
		/// </summary>
		public IObjectListView SkyBoxLibraryView()
		{
			if (this.jobView == null)
			{
				this.jobView = new SkyBoxResourceLoader(this, this.host.CreateSkyBoxResourceLocation());
			}
			return this.jobView;
		}

		/// <summary>
		/// Bound once to the SkyBoxMaterialSet of the project loaded at the first call, or to null
		/// if none is loaded.
		/// </summary>
		private IObjectListView GetProjectSkyBoxesView()
		{
			if (this.headerPanel == null)
			{
				this.headerPanel = new SynchronizedListView(new ProjectSkyBoxSelector(this, this.GetProjectContext().GetProject()?.SkyBoxMaterialSet));
			}
			return this.headerPanel;
		}

		public IObjectListView ProjectSkyBoxesView()
		{
			return this.GetProjectSkyBoxesView();
		}

		private IObjectListView GetFooterListView()
		{
			if (this.footerPanel == null)
			{
				this.footerPanel = new FooterObjectListView(this);
			}
			return this.footerPanel;
		}

		public IObjectListView FooterListView()
		{
			return this.GetFooterListView();
		}

		private IObjectListView GetSideListView()
		{
			if (this.sidePanel == null)
			{
				this.sidePanel = new SideObjectListView(this);
			}
			return this.sidePanel;
		}

		public IObjectListView SideListView()
		{
			return this.GetSideListView();
		}

		/// <summary>
		/// Unlike ApplyProjectMaterial, this makes no clone: when no equivalent is found, the
		/// library object itself is applied and added to SkyBoxMaterialSet. The check is on
		/// GetActiveObject(), not on the active view. With no active object nothing is added.
		/// </summary>
		internal void ApplyProjectSkyBox(MaterialBase material)
		{
			MaterialBase existing = this.GetProjectContext().GetProject().SkyBoxMaterialSet.Find(material);
			if (this.GetActiveObject() != null)
			{
				if (existing != null)
				{
					this.ApplySkyBox(existing);
					return;
				}
				this.ApplySkyBox(material);
				this.GetProjectContext().GetProject().SkyBoxMaterialSet.Add(material);
			}
		}

		/// <summary>
		/// Sets the active object's default material, and does nothing without an active object.
		/// </summary>
		internal void ApplySkyBox(MaterialBase material)
		{
			if (this.GetActiveObject() != null)
			{
				this.GetActiveObject().SetDefaultMaterial(material);
			}
		}

		internal void SetDefaultDimension(float dimension)
		{
			if (this.GetActiveObject() != null)
			{
				this.GetActiveObject().SetDefaultDimension(dimension);
			}
		}

		/// <summary>
		/// The active object must be a DrawingViewBase, because the cast throws an
		/// InvalidCastException for any other type.
		/// </summary>
		internal void ResetDrawingDefaults()
		{
			if (this.GetActiveObject() != null)
			{
				((DrawingViewBase)this.GetActiveObject()).ResetDefaults();
			}
		}

		/// <summary>
		/// The layer name is the string form of the command's current value. Nothing happens when
		/// that value is null.
		/// </summary>
		private void ExecuteMoveToLayer(CommandItem command)
		{
			if (this.GetActiveObject() != null && command.GetCurrentValue() != null)
			{
				this.GetActiveObject().MoveSelectedToLayer(command.GetCurrentValue().ToString());
			}
		}

		/// <summary>
		/// Menu order is a "None" entry carrying an empty-string argument, a separator, one ViewMap
		/// entry per provider key carrying that key, a separator, and the GIS load entry. For
		/// example, two providers give six items.
		/// </summary>
		private object GetMapMenuItems(CommandItem command)
		{
			List<IMenuItem> list = new List<IMenuItem>();
			list.Add(new CommandMenuItem("None", DorvetecCommand.ViewMap, string.Empty));
			list.Add(new CommandMenuItem());
			foreach (string provider in MapProviders.Providers().Keys)
			{
				list.Add(new CommandMenuItem(provider, DorvetecCommand.ViewMap, provider));
			}
			list.Add(new CommandMenuItem());
			list.Add(new CommandMenuItem(LocalizedStrings.LoadGISLinkVertexDataMenuItem(), DorvetecCommand.ListLoadGISLinkVertexData, null));
			return list;
		}

		/// <summary>
		/// Lists the project's SharedStore, bound once at the first call, like the material and sky
		/// box views.
		/// </summary>
		private IObjectListView GetProjectPathDecoratorsView()
		{
			if (this.menuPanel == null)
			{
				this.menuPanel = new SynchronizedListView(new ProjectObjectPanel(this, this.GetProjectContext().GetProject()?.SharedStore));
			}
			return this.menuPanel;
		}

		public IObjectListView ProjectPathDecoratorsView()
		{
			return this.GetProjectPathDecoratorsView();
		}

		/// <summary>
		/// Adds the decorator to resultCache, whose ActiveEntry the edit, content, add-item and
		/// remove-item commands below act on.
		/// </summary>
		internal void TrackPathDecorator(PathDecorator decorator)
		{
			this.resultCache.TrackObject(decorator);
		}

		public IObjectListView PathDecoratorLibraryView()
		{
			if (this.hostBinding == null)
			{
				this.hostBinding = new PathDecoratorLoader(this, this.host.CreatePathDecoratorResourceLocation());
			}
			return this.hostBinding;
		}

		/// <summary>
		/// The active object builds the undoable action. A null action means the decorator cannot
		/// be applied there, and the host reports this as information. The method returns true only
		/// when an action was executed. ExecuteRemovePathDecorator passes null through this same
		/// path.
		/// </summary>
		internal bool TryApplyPathDecorator(PathDecorator decorator)
		{
			if (this.GetActiveObject() != null)
			{
				IUndoableAction action = this.GetActiveObject().CreateApplyDecoratorAction(decorator);
				if (action != null)
				{
					this.GetProjectContext().UndoManager.Execute(action);
					return true;
				}
				if (this.host != null)
				{
					this.host.NotifyInformation(LocalizedStrings.CantApplyPathDecorator(), false);
				}
			}
			return false;
		}

		internal void ApplyProjectPathDecorator(PathDecorator decorator)
		{
			// An equivalent decorator already in SharedStore is reused as it is.
			PathDecorator existing = this.GetProjectContext().GetProject().SharedStore.Find(decorator);
			if (this.GetActiveObject() != null)
			{
				if (existing != null)
				{
					this.TryApplyPathDecorator(existing);
					return;
				}
				// A new decorator is cloned and added to SharedStore only if applying it
				// succeeded. A decorator that fails to apply leaves no trace in the project.
				decorator = DecoratorSerializer.CloneDecorator(decorator, this.GetServices());
				if (this.TryApplyPathDecorator(decorator))
				{
					this.GetProjectContext().GetProject().SharedStore.Add(decorator);
				}
			}
		}

		/// <summary>
		/// Enablement comes first from the decoratable-selection checks. The active object can then
		/// only veto it when CanApplyPathDecorator is false.
		/// </summary>
		private void UpdateApplyPathDecorator(CommandItem command)
		{
			this.UpdateDecoratableSelection(command);
			if (command.IsEnabled() && this.GetActiveObject() != null && !this.GetActiveObject().CanApplyPathDecorator())
			{
				command.SetEnabled(false);
			}
		}

		private void ExecuteRemovePathDecorator(CommandItem command)
		{
			this.TryApplyPathDecorator(null);
		}

		/// <summary>
		/// True while resultCache has an active tracked editor. All the path-decorator item
		/// commands are enabled from this.
		/// </summary>
		private bool HasActivePathDecorator()
		{
			return this.resultCache.ActiveEntry != null;
		}

		/// <summary>
		/// Checks the active object's selection with the IsHighlightItem predicate, while the
		/// active node below uses IsLabelObjectItem. Each returns false when its owner is absent.
		/// </summary>
		private bool HasDecoratableInActiveObject()
		{
			if (this.GetActiveObject() != null)
			{
				return this.GetActiveObject().GetProject().GetSelection().AnySelected(DelegateCache.Instance.IsHighlightItem);
			}
			return false;
		}

		private bool HasDecoratableInActiveNode()
		{
			if (this.GetActiveNode() != null)
			{
				return this.GetActiveNode().GetProject().GetSelection().AnySelected(DelegateCache.Instance.IsLabelObjectItem);
			}
			return false;
		}

		/// <summary>
		/// Enabled if either the active object or the active node has a matching item selected.
		/// </summary>
		private bool HasDecoratableSelection()
		{
			return this.HasDecoratableInActiveObject() || this.HasDecoratableInActiveNode();
		}

		private void UpdateDecoratableSelection(CommandItem command)
		{
			command.SetEnabled(this.HasDecoratableSelection());
		}

		private void UpdateDecoratableInActiveObject(CommandItem command)
		{
			command.SetEnabled(this.HasDecoratableInActiveObject());
		}

		private void UpdateDecoratableInActiveNode(CommandItem command)
		{
			command.SetEnabled(this.HasDecoratableInActiveNode());
		}

		/// <summary>
		/// Brings forward the object list for the tracked editor's object. Nothing happens without
		/// an active entry.
		/// </summary>
		private void ExecuteEditPathDecorator(CommandItem command)
		{
			ViewTracker<PathDecorator, PathDecoratorEditor>.TrackedView trackedView = this.resultCache.ActiveEntry;
			if (trackedView != null)
			{
				this.ActivateObjectList(trackedView.ui.Object);
			}
		}

		/// <summary>
		/// Moves within SharedStore using the tracker's state, as one undoable command.
		/// </summary>
		private void ExecuteMovePathDecorator(CommandItem command)
		{
			this.GetProjectContext().UndoManager.Execute(new ElementMoveCommand(this.GetProjectContext().GetProject().SharedStore, this.resultCache));
		}

		/// <summary>
		/// Removes the released decorator from resultCache, the counterpart of TrackPathDecorator.
		/// </summary>
		private void OnPathDecoratorReleased(object sender, ValueEventArgs<PathDecorator> e)
		{
			this.resultCache.UntrackObject(e.GetValue());
		}

		private void UpdateAttachPathDecorator(CommandItem command)
		{
			this.UpdatePathDecoratorCommand(command);
		}

		/// <summary>
		/// Opens the content editor of the active tracked decorator editor, if there is one.
		/// </summary>
		private void ExecuteEditPathDecoratorContent(CommandItem command)
		{
			if (this.resultCache.ActiveEntry != null)
			{
				this.resultCache.ActiveEntry.ui.GetContentEditor().Edit();
			}
		}

		private void UpdatePathDecoratorCommand(CommandItem command)
		{
			command.SetEnabled(this.HasActivePathDecorator());
		}

		/// <summary>
		/// Lets the active editor's list view build the add action, and runs it through the undo
		/// manager.
		/// </summary>
		private void ExecuteAddPathDecoratorItem(CommandItem command)
		{
			if (this.resultCache.ActiveEntry != null)
			{
				this.GetProjectContext().UndoManager.Execute(this.resultCache.ActiveEntry.ui.GetListView().CreateAddAction());
			}
		}

		/// <summary>
		/// Requires an active decorator editor and then also a selected item in its list view.
		/// </summary>
		private void UpdateRemovePathDecoratorItem(CommandItem command)
		{
			this.UpdatePathDecoratorCommand(command);
			if (command.IsEnabled() && this.resultCache.ActiveEntry != null)
			{
				command.SetEnabled(this.resultCache.ActiveEntry.ui.GetListView().GetSelectedItem() != null);
			}
		}

		/// <summary>
		/// Same path as add: the list view builds the remove action and the undo manager runs it.
		/// </summary>
		private void ExecuteRemovePathDecoratorItem(CommandItem command)
		{
			if (this.resultCache.ActiveEntry != null)
			{
				IUndoableAction value = this.resultCache.ActiveEntry.ui.GetListView().CreateRemoveAction();
				this.GetProjectContext().UndoManager.Execute(value);
			}
		}

		/// <summary>
		/// The sequence is copied into a list only to count it. A single item is cast with "as", so
		/// a non-grid object clears the grid. Two or more items keep only their IGridObject members
		/// in a CompositeGridObject. For example, [gridA, "text", gridB] gives a composite of two.
		/// A null or empty sequence clears the grid. newObjects is enumerated a second time for the
		/// composite.
		/// </summary>
		public void SetCurrentObjects(IEnumerable<object> newObjects, PropertyGridContext context)
		{
			if (newObjects != null)
			{
				List<object> list = new List<object>(newObjects);
				if (list.Count == 1)
				{
					this.SetCurrentObject(list[0] as IGridObject, context, default(bool?));
					return;
				}
				if (list.Count > 1)
				{
					List<IGridObject> list2 = new List<IGridObject>();
					foreach (object o in newObjects)
					{
						if (o is IGridObject)
						{
							list2.Add(o as IGridObject);
						}
					}
					this.SetCurrentObject(new CompositeGridObject(list2.ToArray()), context, default(bool?));
					return;
				}
			}
			this.SetCurrentObject(null, context, default(bool?));
		}

		/// <summary>
		/// The lock is created once, with ApplyPendingSelection as the action to run on release.
		/// </summary>
		private UpdateLock GetSelectionLock()
		{
			if (this.loadingIndicator == null)
			{
				this.loadingIndicator = new UpdateLock(new Action(this.ApplyPendingSelection));
			}
			return this.loadingIndicator;
		}

		/// <summary>
		/// Dispose the returned handle to end the batch. SetCurrentObject calls made in the
		/// meantime collapse into the last one, which is applied on release.
		/// </summary>
		public IDisposable BeginSelectionBatch()
		{
			return this.GetSelectionLock().Lock();
		}

		/// <summary>
		/// Runs when the selection lock is released: the request stored while it was held is
		/// applied, and cleared first so a selection it causes is not applied twice.
		/// </summary>
		private void ApplyPendingSelection()
		{
			if (this.pairedItem != null)
			{
				Tuple<IGridObject, PropertyGridContext> pending = this.pairedItem;
				this.pairedItem = null;
				this.SetCurrentObject(pending.Item1, pending.Item2, default(bool?));
			}
		}

		/// <summary>
		/// These experiment types are never editable in the property grid, whatever the engine's
		/// state.
		/// </summary>
		private bool IsExperimentObject(IGridObject gridObject)
		{
			return gridObject is Experiment2 || gridObject is ExperimentScenario || gridObject is ExperimentControl || gridObject is ExperimentResponse || gridObject is ExperimentConstraint || gridObject is ExperimentRunner;
		}

		/// <summary>
		/// Editable means non-null, engine not busy, and not an experiment object. IsLockedObject
		/// is the exact negation.
		/// </summary>
		internal bool IsEditableObject(IGridObject gridObject)
		{
			if (gridObject != null && !this.GetEngine().IsBusy() && !this.IsExperimentObject(gridObject))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Guards run in this order. While the grid controller's refresh guard is active, or the
		/// context is a FacilityModel in bulk update, the call is dropped and not stored. While the
		/// selection lock is held, the request replaces any earlier pending one. Otherwise a null
		/// editable falls back to IsEditableObject. Listeners hear of the change only when the grid
		/// controller accepts the new object.
		/// </summary>
		public void SetCurrentObject(IGridObject gridObject, PropertyGridContext context, bool? editable = default)
		{
			if (this.GetPropertyGridController().refreshGuard.IsActive())
			{
				return;
			}
			FacilityModel facility = context as FacilityModel;
			if (facility != null && facility.IsBulkUpdating())
			{
				return;
			}
			if (this.GetSelectionLock().IsLocked())
			{
				this.pairedItem = Tuple.Create<IGridObject, PropertyGridContext>(gridObject, context);
				return;
			}
			if (!this.GetPropertyGridController().SetCurrentObject(gridObject, context, false, editable ?? this.IsEditableObject(gridObject)))
			{
				return;
			}
			if (this.onItemChanged != null)
			{
				this.onItemChanged(gridObject);
			}
		}

		/// <summary>
		/// The property is selected by name after the object is set, even when that set was dropped
		/// or deferred by the guards.
		/// </summary>
		public void SetCurrentObject(IGridObject gridObject, PropertyGridContext context, string propertyName)
		{
			this.SetCurrentObject(gridObject, context, default(bool?));
			this.GetPropertyGridController().SelectPropertyByName(propertyName, true);
		}

		internal IEditorHost CreateRepeatingPropertyEditor(RepeatingPropertyController controller)
		{
			return this.host.CreateRepeatingPropertyEditor(controller);
		}

		internal IPropertyEditorHost CreatePropertyGridEditor(PropertyGridController controller)
		{
			return this.host.CreatePropertyGridEditor(controller);
		}

		/// <summary>
		/// The dataBinder field is the property grid controller that the aliases below reach.
		/// </summary>
		internal PropertyGridController GetPropertyGridController()
		{
			return this.dataBinder;
		}

		// The property grid controller under the name AddSelectionChanged uses: its command manager
		// is the one besides the controller's own that the handler is given.
		internal PropertyGridController GetShell() => this.GetPropertyGridController();

		internal void RefreshPropertyGrid()
		{
			this.GetPropertyGridController()?.Refresh();
		}

		// The property grid refresh under the name the table bindings list uses once it has switched
		// an importer's active configuration (the grid shows the settings of that configuration).
		internal void RefreshView() => this.RefreshPropertyGrid();

		/// <summary>
		/// Lock-free subscribe: combines with the value read and swaps it in only if the field is
		/// unchanged. If another thread changed it in between, CompareExchange returns the newer
		/// value and the loop retries with it.
		/// </summary>
		public void AddCurrentObjectChanged(Action<IGridObject> handler)
		{
			Action<IGridObject> action = this.onItemChanged;
			Action<IGridObject> action2;
			do
			{
				action2 = action;
				Action<IGridObject> value = (Action<IGridObject>)Delegate.Combine(action2, handler);
				action = Interlocked.CompareExchange<Action<IGridObject>>(ref this.onItemChanged, value, action2);
			}
			while ((object)action != (object)action2);
		}

		/// <summary>
		/// Same compare-and-swap loop as AddCurrentObjectChanged. Removing a handler that was never
		/// added leaves the delegate as it is.
		/// </summary>
		public void RemoveCurrentObjectChanged(Action<IGridObject> handler)
		{
			Action<IGridObject> action = this.onItemChanged;
			Action<IGridObject> action2;
			do
			{
				action2 = action;
				Action<IGridObject> value = (Action<IGridObject>)Delegate.Remove(action2, handler);
				action = Interlocked.CompareExchange<Action<IGridObject>>(ref this.onItemChanged, value, action2);
			}
			while ((object)action != (object)action2);
		}

		// The current object of the property grid and its listeners, under the names callers
		// use.
		public void A(IGridObject gridObject, PropertyGridContext context, bool? editable = default) => this.SetCurrentObject(gridObject, context, editable);

		public void A(IEnumerable<object> newObjects, PropertyGridContext context) => this.SetCurrentObjects(newObjects, context);

		public void SelectGridObject(IGridObject gridObject, PropertyGridContext context, bool? editable) => this.SetCurrentObject(gridObject, context, editable);

		public void SetSelection(IGridObject gridObject, PropertyGridContext context, bool? editable) => this.SetCurrentObject(gridObject, context, editable);

		public void ActivateObject(IGridObject gridObject, PropertyGridContext context, bool? editable) => this.SetCurrentObject(gridObject, context, editable);

		public void Select(IGridObject gridObject, PropertyGridContext context, bool? editable) => this.SetCurrentObject(gridObject, context, editable);

		public void ShowProperties(IGridObject gridObject, PropertyGridContext context, string propertyName) => this.SetCurrentObject(gridObject, context, propertyName);

		public void ShowProperties(IEnumerable<object> newObjects, PropertyGridContext context) => this.SetCurrentObjects(newObjects, context);

		public void ShowInPropertyGrid(IGridObject gridObject, PropertyGridContext context) => this.SetCurrentObject(gridObject, context, default(bool?));

		public void SetPropertyGrid(IPropertyGrid grid) => this.AttachPropertyGrid(grid);

		/// <summary>
		/// An object the property grid may not edit (see IsEditableObject) is locked against the
		/// grid's reference commands.
		/// </summary>
		internal bool IsLockedObject(IGridObject gridObject) => !this.IsEditableObject(gridObject);

		public void A(Action<IGridObject> handler) => this.AddCurrentObjectChanged(handler);

		public void AddObjectActivatedHandler(Action<IGridObject> handler) => this.AddCurrentObjectChanged(handler);

		public void a(Action<IGridObject> handler) => this.RemoveCurrentObjectChanged(handler);

		public void RemoveObjectActivatedHandler(Action<IGridObject> handler) => this.RemoveCurrentObjectChanged(handler);

		public void AddSelectionChanged(Action<IGridObject> handler) => this.AddCurrentObjectChanged(handler);

		public void RemoveSelectionChanged(Action<IGridObject> handler) => this.RemoveCurrentObjectChanged(handler);

		public IGridObject GetSelectedGridObject() => this.GetCurrentObject();

		internal void RefreshPropertyWindows() => this.RefreshPropertyGrid();

		internal IPropertyEditorHost CreatePropertyEditorHost(PropertyGridController controller) => this.CreatePropertyGridEditor(controller);

		/// <summary>
		/// Null when no property grid controller exists.
		/// </summary>
		public IGridObject GetCurrentObject()
		{
			if (this.GetPropertyGridController() != null)
			{
				return this.GetPropertyGridController().CurrentObject;
			}
			return null;
		}

		/// <summary>
		/// The grid gets the controller as its property source before the controller attaches to
		/// it.
		/// </summary>
		public void AttachPropertyGrid(IPropertyGrid grid)
		{
			grid.PropertySource = this.GetPropertyGridController();
			this.GetPropertyGridController().AttachPropertyGrid(grid);
		}

		/// <summary>
		/// The controllers are copied to an array, so the callers' loops do not enumerate the live
		/// dictionary that SubscriptionRemover.OnCompleted removes entries from. A null or unknown
		/// owner yields an empty sequence.
		/// </summary>
		private IEnumerable<RepeatingPropertyController> GetRepeatingControllers(object owner)
		{
			Dictionary<object, RepeatingPropertyController> dictionary;
			if (owner != null && this.bindingCache.TryGetValue(owner, out dictionary))
			{
				return dictionary.Values.ToArray<RepeatingPropertyController>();
			}
			return Enumerable.Empty<RepeatingPropertyController>();
		}

		/// <summary>
		/// Calls Refresh on every collection editor open for that owner.
		/// </summary>
		private void RefreshRepeatingControllers(object owner)
		{
			foreach (RepeatingPropertyController controller in this.GetRepeatingControllers(owner))
			{
				controller.Refresh();
			}
		}

		/// <summary>
		/// Calls Show on each such controller with a null completion callback.
		/// </summary>
		private void ShowRepeatingControllers(object owner)
		{
			foreach (RepeatingPropertyController controller in this.GetRepeatingControllers(owner))
			{
				controller.Show(null);
			}
		}

		/// <summary>
		/// Keeps one editor per owner and per collection key. The owner is ActiveRun, or else the
		/// active experiment. With neither, nothing happens and onEditFinished is never called. A
		/// new controller is shown with the remover's completion handler. An existing one is only
		/// activated, so the onEditFinished of that later call is not attached to anything.
		/// </summary>
		public void EditCollection(IObjectCollection collection, Action onEditFinished = null)
		{
			SubscriptionRemover remover = new SubscriptionRemover();
			remover.Key = collection;
			remover.OnRemoved = onEditFinished;
			if (remover.OnRemoved == null)
			{
				remover.OnRemoved = DelegateCache.Instance.DoNothing;
			}
			if (this.ActiveRun == null && this.GetActiveExperiment() == null)
			{
				return;
			}
			object owner = this.ActiveRun;
			if (owner == null)
			{
				owner = this.GetActiveExperiment();
			}
			// Creates the owner's dictionary on first use and stores it, so later calls for the
			// same owner share it.
			if (!this.bindingCache.TryGetValue(owner, out remover.Subscriptions))
			{
				remover.Subscriptions = new Dictionary<object, RepeatingPropertyController>();
				this.bindingCache[owner] = remover.Subscriptions;
			}
			bool exists = false;
			if (!remover.Subscriptions.TryGetValue(remover.Key.KeyObject, out remover.Subscription))
			{
				remover.Subscription = new RepeatingPropertyController(this, remover.Key);
				remover.Subscriptions[remover.Key.KeyObject] = remover.Subscription;
			}
			else
			{
				exists = true;
			}
			if (!exists)
			{
				remover.Subscription.Show(new Action<bool>(remover.OnCompleted));
				return;
			}
			remover.Subscription.Activate();
		}

		public void NavigateTo(IObjectCollection collection, Action onEditFinished) => this.EditCollection(collection, onEditFinished);

		/// <summary>
		/// Carries one EditCollection call's state: when the editor it opened is closed, its
		/// controller leaves the owner's dictionary, so the next edit of the collection opens a new
		/// one, and the caller's callback runs.
		/// </summary>
		private sealed class SubscriptionRemover
		{
			/// <summary>
			/// The edited collection. Its KeyObject is the dictionary key removed on completion.
			/// </summary>
			public IObjectCollection Key;
			/// <summary>
			/// The caller's callback, or DelegateCache.Instance.DoNothing, so OnCompleted can
			/// invoke it without a null check.
			/// </summary>
			public Action OnRemoved;
			public Dictionary<object, RepeatingPropertyController> Subscriptions;
			public RepeatingPropertyController Subscription;

			/// <summary>
			/// The entry is removed whatever the closed flag says, then the callback runs.
			/// </summary>
			internal void OnCompleted(bool closed)
			{
				this.Subscriptions.Remove(this.Key.KeyObject);
				this.OnRemoved();
			}
		}

		/// <summary>
		/// Enabled by default. While the active run is busy, the command is disabled unless the
		/// current object is a StepBase or a Breakpoint. Without an active run, a running active
		/// experiment disables it.
		/// </summary>
		private void UpdateEditProperties(CommandItem command)
		{
			command.SetEnabled(true);
			if (this.ActiveRun != null)
			{
				if (this.ActiveRun.IsBusy())
				{
					command.SetEnabled(false);
				}
				if (!command.IsEnabled())
				{
					IGridObject current = this.GetCurrentObject();
					if (current is StepBase || current is Breakpoint)
					{
						command.SetEnabled(true);
						return;
					}
				}
			}
			else if (this.GetActiveExperiment() != null && this.GetActiveExperiment().IsRunning())
			{
				command.SetEnabled(false);
			}
		}

		/// <summary>
		/// Succeeds only when the facility's Runtime points back to this same facility and the
		/// project contains that run. ActiveRun is assigned only when it differs. A run that is
		/// already active still returns true.
		/// </summary>
		private bool TryActivateRunFor(FacilityModel facility)
		{
			if (facility != null)
			{
				ExperimentRunner run = facility.Runtime;
				if (run != null && (object)run.GetModel() == (object)facility && this.GetProjectContext().GetProject().ContainsRun(run))
				{
					if ((object)this.ActiveRun != (object)run)
					{
						this.ActiveRun = run;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Makes the run active and shows the element: a process, element or state in the view
		/// that holds it, any other grid object in the property grid at the named property. False
		/// when the run is not one of the project's or nothing can show the element.
		/// </summary>
		public bool ActivateViewElement(ExperimentRunner run, object element, string propertyName)
		{
			// A null run or one not in the project fails before any view changes.
			if (run == null || !this.TryActivateRunFor(run.GetFacilityModel()))
			{
				return false;
			}
			if (element is ProcessElement || element is Element || element is StateVariable2)
			{
				this.ShowObject(element);
				return true;
			}
			if (element is IGridObject gridObject)
			{
				this.SetCurrentObject(gridObject, null, propertyName);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows a search result: the project's model of that name, and the found object in it at
		/// the named property (ActivateViewElement). Nothing happens when no model has the name.
		/// </summary>
		public bool ActivateViewByName(string projectItemName, global::Parsing.ISearchable item, string keyName)
		{
			ExperimentRunner run = this.GetProjectContext().GetProject()?.FindModel(projectItemName);
			return run != null && this.ActivateViewElement(run, item, keyName);
		}

		internal void FindViewForKey(object item) => this.ShowObject(item);

		/// <summary>
		/// Each kind activates its owning run, switches the model view and selects the item. A
		/// ProcessElement is selected in the process panel, which also brings the view forward. An
		/// Element is selected in the results data source. A StateVariable2 is found through its
		/// owner's definition, which must be the FacilityModel. Any other item, or a failed
		/// activation, does nothing.
		/// </summary>
		public void ShowObject(object item)
		{
			if (item is ProcessElement)
			{
				ProcessElement processElement = item as ProcessElement;
				if (this.TryActivateRunFor(processElement.Parent))
				{
					this.ShowModelView(ModelViewType.Process);
					if (this.CurrentStepSetPanel()?.Document != null)
					{
						this.CurrentStepSetPanel().Document.SelectElement(processElement, null, StepExitType.None, false, false, false, false);
						this.FocusActiveView(false);
						return;
					}
				}
			}
			else if (item is Element)
			{
				Element element = item as Element;
				if (this.TryActivateRunFor(element.Parent))
				{
					this.ShowModelView(ModelViewType.Elements);
					if (this.ModelViewAccessor() != null)
					{
						this.GetModelViewContainer().ResultsDataSource.SelectItem(element);
						return;
					}
				}
			}
			else if (item is StateVariable2)
			{
				StateVariable2 stateVariable = item as StateVariable2;
				ElementDefinitionBase definition = stateVariable.Owner.Definition;
				if (this.TryActivateRunFor(definition as FacilityModel))
				{
					this.ShowModelView(ModelViewType.State);
					if (this.CurrentStatesView() != null)
					{
						this.GetModelViewContainer().StatesView.SelectItem(stateVariable);
					}
				}
			}
		}

		/// <summary>
		/// The model view container's runtime tree takes precedence over the experiment container's
		/// property list. The method returns null when neither container exists.
		/// </summary>
		public PropertyListPresenter GetPropertyListPresenter()
		{
			if (this.GetModelViewContainer() != null)
			{
				return this.GetModelViewContainer().RuntimeTree;
			}
			if (this.GetExperimentViewContainer() != null)
			{
				return this.GetExperimentViewContainer().PropertyList;
			}
			return null;
		}

		/// <summary>
		/// Created once, with ReloadState as the action run on release.
		/// </summary>
		private UpdateLock GetRefreshLock()
		{
			if (this.progressIndicator == null)
			{
				this.progressIndicator = new UpdateLock(new Action(this.ReloadState));
			}
			return this.progressIndicator;
		}

		/// <summary>
		/// Runs when the refresh lock is released, carrying out what was deferred under it.
		/// </summary>
		private void ReloadState() => this.ProcessPendingRefresh();

		private bool IsRefreshLocked()
		{
			return this.GetRefreshLock().IsLocked();
		}

		/// <summary>
		/// Dispose the returned handle to end the batch. Error-view updates and queued messages
		/// wait until then.
		/// </summary>
		public IDisposable BeginRefreshBatch()
		{
			return this.GetRefreshLock().Lock();
		}

		public IDisposable SuspendRefresh() => this.BeginRefreshBatch();

		public IDisposable SuspendUpdates() => this.BeginRefreshBatch();

		public IDisposable SuppressNotifications() => this.BeginRefreshBatch();

		/// <summary>
		/// The unscoped form of BeginRefreshBatch. ExitRefreshLock ends what this starts.
		/// </summary>
		public void EnterRefreshLock()
		{
			this.GetRefreshLock().Enter();
		}

		public void ExitRefreshLock()
		{
			this.GetRefreshLock().Exit();
		}

		/// <summary>
		/// Does nothing while the lock is still held. A pending error-view update, flagged by
		/// isReadOnly, is carried out and the flag cleared. Queued messages are copied before the
		/// field is cleared, so the deferred report keeps them. For example, two queued messages
		/// give a copy of two for DeferExecution and an empty queue. Without a host the messages
		/// are dropped.
		/// </summary>
		private void ProcessPendingRefresh()
		{
			ErrorReporter reporter = new ErrorReporter();
			reporter.Owner = this;
			if (!this.IsRefreshLocked())
			{
				if (this.isReadOnly)
				{
					this.UpdateErrorView();
					this.isReadOnly = false;
				}
				if (this.messages.Count > 0)
				{
					if (this.host != null)
					{
						reporter.Messages = new List<string>(this.messages);
						this.host.DeferExecution(new Action(reporter.ReportErrors));
					}
					this.messages.Clear();
				}
			}
		}

		/// <summary>
		/// Carries the run-time errors queued under the refresh lock to the deferred report, where
		/// each is handled as it would have been had it been thrown when it happened.
		/// </summary>
		private sealed class ErrorReporter
		{
			public ProjectController Owner;
			public List<string> Messages;

			internal void ReportErrors()
			{
				foreach (string message in this.Messages)
				{
					this.Owner.HandleRuntimeError(new GalteZa.DorvetecRuntimeException(message));
				}
			}
		}

		/// <summary>
		/// Under the refresh lock this only flags the update in isReadOnly for
		/// ProcessPendingRefresh. Otherwise the host's error view is activated when the property
		/// list presenter has properties, and deactivated when it has none.
		/// </summary>
		internal void UpdateErrorView()
		{
			if (this.IsRefreshLocked())
			{
				this.isReadOnly = true;
				return;
			}
			if (this.host != null && this.host.StaticViewContainer != null)
			{
				if (this.GetPropertyListPresenter() != null && this.GetPropertyListPresenter().HasProperties())
				{
					this.host.StaticViewContainer.ActivateErrorView();
					return;
				}
				this.host.StaticViewContainer.DeactivateErrorView();
			}
		}

		/// <summary>
		/// Passes the index to the presenter, and is ignored when there is none.
		/// </summary>
		internal void NotifyErrorSelected(int index)
		{
			if (this.GetPropertyListPresenter() != null)
			{
				this.GetPropertyListPresenter().NotifyItemSelected(index);
			}
		}

		internal void ShowValidationError(int index) => this.NotifyErrorSelected(index);

		/// <summary>
		/// Enabled exactly while the process model view is active.
		/// </summary>
		private void UpdateProcessViewCommand(CommandItem command)
		{
			if (this.IsModelViewActive(ModelViewType.Process))
			{
				command.SetEnabled(true);
				return;
			}
			command.SetEnabled(false);
		}

		/// <summary>
		/// Returns the process panel only when the active view is the process view of the model
		/// container.
		/// </summary>
		internal StepSetPanel CurrentStepSetPanel()
		{
			if (this.activeViewKey != null && this.GetModelViewContainer() != null && this.activeViewKey == this.GetModelViewContainer().GetView(ModelViewType.Process))
			{
				return this.GetModelViewContainer().ProcessView;
			}
			return null;
		}

		// The process panels under the names callers use.
		internal StepSetPanel GetWatchChain() => this.CurrentStepSetPanel();

		/// <summary>
		/// Returns the states view only when the active view is the states view of the model
		/// container.
		/// </summary>
		internal StatesView CurrentStatesView()
		{
			if (this.activeViewKey != null && this.GetModelViewContainer() != null && this.activeViewKey == this.GetModelViewContainer().GetView(ModelViewType.State))
			{
				return this.GetModelViewContainer().StatesView;
			}
			return null;
		}

		// The states view under the name the state commands use.
		private StatesView GetStatesViewController() => this.CurrentStatesView();

		/// <summary>
		/// Returns the properties view only when it is the active view of the model container.
		/// </summary>
		private PropertySource GetActivePropertiesView()
		{
			if (this.activeViewKey != null && this.GetModelViewContainer() != null && this.activeViewKey == this.GetModelViewContainer().GetView(ModelViewType.Property))
			{
				return this.GetModelViewContainer().PropertiesView;
			}
			return null;
		}

		/// <summary>
		/// Returns the scripted steps view only when it is the active view of the model container.
		/// </summary>
		internal App.ViewStates.ScriptedStepsView ActiveSelectionSet
		{
			get
			{
				if (this.activeViewKey != null && this.GetModelViewContainer() != null && this.activeViewKey == this.GetModelViewContainer().GetView(ModelViewType.ScriptedSteps))
				{
					return this.GetModelViewContainer().ScriptedStepsView;
				}
				return null;
			}
		}

		/// <summary>
		/// Looks up the run's own view manager in elementStates, whichever view is active. Null for
		/// a run that has none.
		/// </summary>
		internal StepSetPanel GetStepSetPanelFor(ExperimentRunner run)
		{
			ModelViewManager manager = null;
			if (this.elementStates.TryGetValue(run, out manager))
			{
				return manager.ProcessView;
			}
			return null;
		}

		/// <summary>
		/// Shows the object list of a definition: the active model's object list is set to list
		/// the instances of the definition (its steps, processes, elements or links) and the
		/// object list window is brought forward. An item that is not a definition only brings the
		/// window forward.
		/// </summary>
		internal void ActivateObjectList(object item)
		{
			if (item is PropertyGridContext definition && this.GetModelViewContainer() != null)
			{
				this.GetModelViewContainer().ItemsSynchronizer.SetContext(definition);
			}
			if (this.host != null && this.host.StaticViewContainer != null)
			{
				this.host.StaticViewContainer.ActivateObjectListView();
			}
		}

		/// <summary>
		/// Brings the active view forward in the host's view container. The flag says whether it
		/// also takes the keyboard focus, as ActivateWatchView's does; the container's ShowView is
		/// all the host offers, so both bring the view forward.
		/// </summary>
		internal void FocusActiveView(bool takeFocus)
		{
			if (this.activeViewKey != null && this.host != null && this.host.PrimaryViewContainer != null)
			{
				this.host.PrimaryViewContainer.ShowView(this.activeViewKey);
			}
		}

		internal bool IsActiveRunBusy()
		{
			return this.ActiveRun != null && this.ActiveRun.IsBusy();
		}

		/// <summary>
		/// Watch mode: the active model's watch list is there and its run is under way, so the
		/// watch shows live values (the go-to-process-watch command checks it).
		/// </summary>
		internal bool IsWatchModeActive()
		{
			return this.GetViewSettings != null && this.IsActiveRunBusy();
		}

		/// <summary>The run of the active model that is under way, or null when none is.</summary>
		internal SimulationRun GetActiveActivity()
		{
			return this.ActiveRun?.ActiveModel;
		}

		/// <summary>
		/// Whether the active model is read only (its model's read-only flag); null when no model
		/// is active.
		/// </summary>
		internal bool? GetReadOnly()
		{
			return this.ActiveRun?.GetFacilityModel().IsReadOnly();
		}

		/// <summary>
		/// Null, not an empty sequence, when no project is loaded. Otherwise the runs that pass
		/// IsItemEnabled are mapped through GetItemText.
		/// </summary>
		internal IEnumerable<string> GetBusyRunNames()
		{
			FreeSpaceSteeringModel project = this.GetProjectContext().GetProject();
			if (project == null)
			{
				return null;
			}
			return project.Runs.Where<ExperimentRunner>(DelegateCache.Instance.IsItemEnabled).Select<ExperimentRunner, string>(DelegateCache.Instance.GetItemText);
		}

		// The names of the busy runs under the names the state and event lists use.
		internal IEnumerable<string> GetRunningModelNames() => this.GetBusyRunNames();

		/// <summary>
		/// The panel is dereferenced without a check, so this relies on being run only when
		/// UpdateStepSetCommand found a panel.
		/// </summary>
		private void ExecuteAddNewStep(CommandItem command)
		{
			if (!this.HasFlaggedEntity)
			{
				this.CurrentStepSetPanel().AddNewStep();
			}
		}

		private void UpdateStepSetCommand(CommandItem command)
		{
			// Requires the process panel and no flagged entity.
			command.SetEnabled(this.CurrentStepSetPanel() != null && !this.HasFlaggedEntity);
		}

		private void ExecuteRemoveSelectedSteps(CommandItem command)
		{
			if (!this.HasFlaggedEntity)
			{
				this.CurrentStepSetPanel().RemoveSelectedSteps();
			}
		}

		/// <summary>
		/// The command is disabled first, so visible follows the panel's CanEditSelection whenever
		/// a panel exists and no entity is flagged.
		/// </summary>
		private void UpdateRemoveSelectedSteps(CommandItem command)
		{
			command.SetEnabled(false);
			if (this.CurrentStepSetPanel() != null && !this.HasFlaggedEntity)
			{
				command.SetEnabled(this.CurrentStepSetPanel().CanEditSelection());
			}
			command.SetVisible(command.IsEnabled());
		}

		private void ExecuteLinkSelectedStep(CommandItem command)
		{
			if (!this.HasFlaggedEntity)
			{
				this.CurrentStepSetPanel().LinkSelectedStep();
			}
		}

		/// <summary>
		/// Link is offered only when the process is not yet linked and the hierarchy check allows
		/// linking. Unlink, below, is offered only when it is linked.
		/// </summary>
		private void UpdateLinkSelectedStep(CommandItem command)
		{
			command.SetEnabled(false);
			command.SetVisible(false);
			if (this.CurrentStepSetPanel() != null && this.CurrentStepSetPanel().Document.GetProcess() != null && !this.HasFlaggedEntity)
			{
				ProcessElement.PasteFlags flags = this.CurrentStepSetPanel().Document.GetProcess().IsInHierarchyOf(this.CurrentStepSetPanel().Document.Model);
				command.SetEnabled(!flags.IsLinked && flags.CanLink);
				command.SetVisible(command.IsEnabled());
			}
		}

		private void ExecuteUnlinkSelectedStep(CommandItem command)
		{
			if (!this.HasFlaggedEntity)
			{
				this.CurrentStepSetPanel().UnlinkSelectedStep();
			}
		}

		private void UpdateUnlinkSelectedStep(CommandItem command)
		{
			command.SetEnabled(false);
			command.SetVisible(false);
			if (this.CurrentStepSetPanel() != null && this.CurrentStepSetPanel().Document.GetProcess() != null && !this.HasFlaggedEntity)
			{
				ProcessElement.PasteFlags flags = this.CurrentStepSetPanel().Document.GetProcess().IsInHierarchyOf(this.CurrentStepSetPanel().Document.Model);
				command.SetEnabled(flags.IsLinked);
				command.SetVisible(command.IsEnabled());
			}
		}

		/// <summary>
		/// The command's current value must be a Step2, because the cast throws for any other
		/// non-null value.
		/// </summary>
		private void ExecuteInsertStep(CommandItem command)
		{
			if (this.CurrentStepSetPanel() != null)
			{
				this.CurrentStepSetPanel().Document.InsertStep((Step2)command.GetCurrentValue());
			}
		}

		/// <summary>
		/// Requires the process view and then either an editable script or steps that can be
		/// pasted. Visible follows enabled.
		/// </summary>
		private void UpdateStepScript(CommandItem command)
		{
			command.SetEnabled(false);
			this.UpdateProcessViewCommand(command);
			if (command.IsEnabled() && this.CurrentStepSetPanel() != null)
			{
				command.SetEnabled(this.CurrentStepSetPanel().IsScriptEditable() || this.CurrentStepSetPanel().CanPasteSteps());
			}
			command.SetVisible(command.IsEnabled());
		}

		/// <summary>
		/// An editable script takes precedence: the selection is attached. Only otherwise are
		/// pasteable steps imported.
		/// </summary>
		private void ExecuteStepScript(CommandItem command)
		{
			if (this.CurrentStepSetPanel() == null)
			{
				return;
			}
			if (this.CurrentStepSetPanel().IsScriptEditable())
			{
				this.CurrentStepSetPanel().AttachSelected();
				return;
			}
			if (this.CurrentStepSetPanel().CanPasteSteps())
			{
				this.CurrentStepSetPanel().ImportSteps();
			}
		}

		/// <summary>
		/// When every selected step shares one color (as GetCommonValue reports), the tracker's
		/// swatch takes that color. With no selected steps the tracker is reset to Color.Empty. A
		/// mixed selection leaves the last color in place. The swatch is set as the current value
		/// at the end in all cases, including when the command is disabled.
		/// </summary>
		private void UpdateStepColor(CommandItem command)
		{
			this.UpdateProcessViewCommand(command);
			if (command.IsEnabled())
			{
				command.SetEnabled(this.CurrentStepSetPanel().Document.SelectedSteps().Any<StepBase>());
				if (command.IsEnabled())
				{
					bool found;
					Color value = CommonValueFinder.GetCommonValue<Color, StepBase>(this.CurrentStepSetPanel().Document.SelectedSteps(), (StepBase step) => step.Color, ChangeTracker.EmptyColor, out found);
					if (found)
					{
						this.saveTracker.ApplyColor(value);
						command.SetCurrentValue(this.saveTracker.GetSwatch());
					}
				}
				else
				{
					this.saveTracker.ApplyColor(Color.Empty);
				}
			}
			command.SetCurrentValue(this.saveTracker.GetSwatch());
		}

		/// <summary>
		/// A Color supplied by the command overrides the tracker's color. All the per-step changes
		/// run inside one undo scope, so three selected steps give three value changes that undo as
		/// one step.
		/// </summary>
		private void ExecuteStepColor(CommandItem command)
		{
			this.UpdateProcessViewCommand(command);
			if (!command.IsEnabled())
			{
				return;
			}
			Color value = this.saveTracker.GetColor();
			if (command.GetCurrentValue() is Color)
			{
				value = (Color)command.GetCurrentValue();
			}
			using (this.GetProjectContext().UndoManager.CreateScope(null, null))
			{
				foreach (StepBase step in this.CurrentStepSetPanel().Document.SelectedSteps())
				{
					this.GetProjectContext().UndoManager.ChangeValue<Color, StepBase>(step, "Color", step.Color, value, DelegateCache.Instance.SetColor);
				}
			}
		}

		/// <summary>
		/// The second argument is true only when no entity is flagged.
		/// </summary>
		private void ExecuteSelectStep(CommandItem command)
		{
			if (this.CurrentStepSetPanel() != null)
			{
				this.CurrentStepSetPanel().SelectStep(command.GetCurrentValue() as IProcessInfo, !this.HasFlaggedEntity);
			}
		}

		private void UpdateSelectStep(CommandItem command)
		{
			this.UpdateProcessViewCommand(command);
		}

		/// <summary>
		/// Null when no process panel is active. Otherwise the panel document's menu items are
		/// returned.
		/// </summary>
		private object GetStepMenuItems(CommandItem command)
		{
			if (this.CurrentStepSetPanel() != null)
			{
				return this.CurrentStepSetPanel().Document.GetMenuItems();
			}
			return null;
		}

		internal ConnectorGrid GetConnectorGrid()
		{
			if (this.CurrentStepSetPanel() != null)
			{
				return this.CurrentStepSetPanel().Document.GetGrid();
			}
			return null;
		}

		/// <summary>
		/// Disabled while the grid is busy. Otherwise enabled when the selected step has a grid
		/// position, or when no step is selected but the grid is editing its container. Visible
		/// follows enabled.
		/// </summary>
		private void UpdateRename(CommandItem command)
		{
			command.SetEnabled(false);
			ConnectorGrid grid = this.GetConnectorGrid();
			if (grid != null)
			{
				if (grid.IsBusy())
				{
					command.SetEnabled(false);
				}
				else if (grid.Editor().GetSelectedStep() != null)
				{
					if (grid.FindCoord(grid.Editor().GetSelectedStep()) != GridCoord.None)
					{
						command.SetEnabled(true);
					}
				}
				else if (grid.IsEditingContainer())
				{
					command.SetEnabled(true);
				}
			}
			command.SetVisible(command.IsEnabled());
		}

		/// <summary>
		/// Opens an in-place editor over the selected step's name cell, or over the container's
		/// name area when no step is selected. An empty bounds rectangle opens nothing. The step's
		/// validator and the container's validator differ, the step one being on
		/// AlternateNameRenameBinding.
		/// </summary>
		private void ExecuteRename(CommandItem command)
		{
			NameRenameBinding renameBinding = new NameRenameBinding();
			renameBinding.Binder = this;
			renameBinding.Source = this.GetConnectorGrid();
			if (renameBinding.Source != null && !renameBinding.Source.IsBusy() && this.GetHostWindow() != null)
			{
				AlternateNameRenameBinding stepRename = new AlternateNameRenameBinding();
				stepRename.Parent = renameBinding;
				stepRename.Target = stepRename.Parent.Source.Editor().GetSelectedStep();
				if (stepRename.Target != null)
				{
					GridCoord coord = stepRename.Parent.Source.FindCoord(stepRename.Target);
					if (coord != GridCoord.None)
					{
						Rectangle stepNameBounds = stepRename.Parent.Source.Cursor().StepNameBounds(coord.Column(), coord.Row());
						if (stepNameBounds != Rectangle.Empty)
						{
							this.GetHostWindow().OpenRenameInPlaceEditor(stepNameBounds, stepRename.Target.InstanceName, new StringValidator(stepRename.TryRename));
							return;
						}
					}
				}
				else if (stepRename.Parent.Source.IsEditingContainer())
				{
					Rectangle nameBounds = stepRename.Parent.Source.Cursor().NameBounds;
					if (nameBounds != Rectangle.Empty)
					{
						this.GetHostWindow().OpenRenameInPlaceEditor(nameBounds, stepRename.Parent.Source.Container().InstanceName, new StringValidator(stepRename.Parent.TryRename));
					}
				}
			}
		}

		/// <summary>
		/// Renames the process the connector grid edits from the in-place editor, under the rules
		/// a renamed facility object follows: the name must pass the general and the interactive
		/// rename checks, and the rename is one undoable step; otherwise the error is shown and the
		/// editor stays open.
		/// </summary>
		private sealed class NameRenameBinding
		{
			public ProjectController Binder;
			public ConnectorGrid Source;

			/// <summary>
			/// error starts empty and is filled by whichever check fails. The rename is executed
			/// only when both checks pass.
			/// </summary>
			internal bool TryRename(string newName)
			{
				ProcessElement container = this.Source.Container();
				string error = string.Empty;
				if (container.CanRenameTo(newName, ref error) && container.CanInteractivelyRenameTo(newName, ref error))
				{
					this.Binder.GetProjectContext().HUX.Execute(new global::App.EditHelpers.RenameItemCommand(this.Binder, container, newName));
					return true;
				}
				this.Binder.GetHostWindow().NotifyError(error, false);
				return false;
			}
		}

		/// <summary>
		/// Renames the step selected in the connector grid from the in-place editor, as one
		/// undoable change of its instance name (the name the step's property grid row sets).
		/// </summary>
		private sealed class AlternateNameRenameBinding
		{
			public NameRenameBinding Parent;
			public StepBase Target;

			/// <summary>
			/// Applies any name without checks and always returns true, so the in-place editor
			/// always accepts the input.
			/// </summary>
			internal bool TryRename(string newName)
			{
				this.Parent.Binder.GetProjectContext().HUX.ChangeValue<string, StepBase>(this.Target, nameof(StepBase.InstanceName), this.Target.InstanceName, newName, (step, value) => step.InstanceName = value);
				return true;
			}
		}

		/// <summary>
		/// With a selected step, its definition goes to ActivateObjectList. Otherwise, while the
		/// container is being edited, a freshly created ProcessElement2 goes to it.
		/// </summary>
		private void ExecuteShowStepProperties(CommandItem command)
		{
			ConnectorGrid grid = this.GetConnectorGrid();
			if (grid != null)
			{
				StepBase step = grid.Editor().GetSelectedStep();
				if (step != null)
				{
					this.ActivateObjectList(step.definition);
					return;
				}
				if (grid.IsEditingContainer())
				{
					this.ActivateObjectList(ProcessElement2.Create(this.GetServices()));
				}
			}
		}

		/// <summary>
		/// Connected means the exit has a destination that also lists the exit among its inputs. An
		/// exit with a destination that does not list it counts as unconnected.
		/// </summary>
		private static bool IsExitConnected(Connector exit)
		{
			return exit != null && exit.Destination != null && exit.Destination.Inputs.Contains(exit);
		}

		/// <summary>
		/// Only the two disconnect commands can become enabled, each from its own exit. Any other
		/// command id leaves the command disabled and hidden.
		/// </summary>
		private void UpdateDisconnectExit(CommandItem command)
		{
			command.SetEnabled(false);
			ConnectorGrid grid = this.GetConnectorGrid();
			if (grid != null)
			{
				if (grid.IsBusy())
				{
					command.SetEnabled(false);
				}
				else if (grid.Editor().GetSelectedStep() != null)
				{
					StepBase step = grid.Editor().GetSelectedStep();
					if (grid.FindCoord(step) != GridCoord.None)
					{
						switch (command.GetCommand())
						{
						case DorvetecCommand.DisconnectSelectedStepExit:
							command.SetEnabled(ProjectController.IsExitConnected(step.PrimaryExit));
							break;
						case DorvetecCommand.DisconnectSelectedStepAlternateExit:
							command.SetEnabled(ProjectController.IsExitConnected(step.AlternateExit));
							break;
						}
					}
				}
			}
			command.SetVisible(command.IsEnabled());
		}

		/// <summary>
		/// Repeats the update's checks before executing, because a stale enablement could otherwise
		/// disconnect while the grid is busy.
		/// </summary>
		private void ExecuteDisconnectExit(CommandItem command)
		{
			ConnectorGrid grid = this.GetConnectorGrid();
			if (grid != null && !grid.IsBusy() && this.GetHostWindow() != null && grid.Editor().GetSelectedStep() != null)
			{
				StepBase step = grid.Editor().GetSelectedStep();
				if (grid.FindCoord(step) != GridCoord.None)
				{
					switch (command.GetCommand())
					{
					case DorvetecCommand.DisconnectSelectedStepExit:
						this.GetProjectContext().UndoManager.Execute(new DisconnectExitCommand(step, step.PrimaryExit, grid));
						break;
					case DorvetecCommand.DisconnectSelectedStepAlternateExit:
						this.GetProjectContext().UndoManager.Execute(new DisconnectExitCommand(step, step.AlternateExit, grid));
						break;
					}
				}
			}
		}

		public NodeListBinder GetNodeListBinder()
		{
			if (this.GetModelViewContainer() != null)
			{
				return this.GetModelViewContainer().OwnerTracker;
			}
			return null;
		}

		/// <summary>
		/// True when the view content's selection has items and any of them passes IsBoundNodeItem,
		/// or when the process panel's selected object is an IBreakpointable.
		/// </summary>
		private bool HasBreakpointables()
		{
			return (this.ResolvedViewContent != null && this.ResolvedViewContent.GetView().GetSelection().HasItems() && this.ResolvedViewContent.GetView().GetSelection().AnySelected(DelegateCache.Instance.IsBoundNodeItem)) || (this.CurrentStepSetPanel() != null && this.CurrentStepSetPanel().Document.GetSelectedObject() is IBreakpointable);
		}

		// The breakpoint targets and the process view under the names the breakpoint flag
		// command uses.
		private bool HasBreakpointTargets() => this.HasBreakpointables();

		private IEnumerable<IBreakpointable> GetBreakpointTargets() => this.GetBreakpointables();

		private StepSetPanel GetActiveProcessView() => this.CurrentStepSetPanel();

		/// <summary>
		/// Applies the action to every target inside one undo scope, so a toggle over several items
		/// undoes as one step.
		/// </summary>
		private void ForEachBreakpointable(Action<IBreakpointable> action)
		{
			using (this.GetProjectContext().UndoManager.CreateScope(null, null))
			{
				foreach (IBreakpointable breakpointable in this.GetBreakpointables())
				{
					action(breakpointable);
				}
			}
		}

		/// <summary>
		/// When ResolvedViewContent is set, only its selection is used: ChartSettings items first,
		/// then path segments. Otherwise the process panel gives a one-element array, whose element
		/// is null if the selected object is not an IBreakpointable. With neither, the result is
		/// empty.
		/// </summary>
		private IEnumerable<IBreakpointable> GetBreakpointables()
		{
			if (this.ResolvedViewContent != null)
			{
				return this.ResolvedViewContent.GetView().GetSelection().GetItems().OfType<ChartSettings>().Select<ChartSettings, IBreakpointable>((ChartSettings settings) => settings).Concat(this.ResolvedViewContent.GetView().GetSelection().GetItems().OfType<IPathSegment>().Select<IPathSegment, IBreakpointable>((IPathSegment segment) => segment));
			}
			if (this.CurrentStepSetPanel() != null)
			{
				return new IBreakpointable[]
				{
					this.CurrentStepSetPanel().Document.GetSelectedObject() as IBreakpointable
				};
			}
			return Enumerable.Empty<IBreakpointable>();
		}

		/// <summary>
		/// UseFirst defaults to adding. Only when GetCommonValue reports a common HasBreakpoint
		/// value does it become the negation of that value. For example, with all three items
		/// carrying breakpoints the value is true, so they are cleared. With a mixed selection
		/// nothing is common, so breakpoints are added, and AddBreakpoint skips the items that have
		/// one.
		/// </summary>
		private void ExecuteToggleBreakpoint(CommandItem command)
		{
			ViewRouter router = new ViewRouter();
			router.Owner = this;
			if (this.HasBreakpointables())
			{
				router.UseFirst = true;
				bool found = false;
				bool allHaveBreakpoints = CommonValueFinder.GetCommonValue<bool, IBreakpointable>(this.GetBreakpointables(), DelegateCache.Instance.HasBreakpoint, false, out found);
				if (found)
				{
					router.UseFirst = !allHaveBreakpoints;
				}
				this.ForEachBreakpointable(new Action<IBreakpointable>(router.Route));
			}
		}

		/// <summary>
		/// Items that already have a breakpoint are left alone. A new one is added as an undoable
		/// BreakpointCommand.
		/// </summary>
		internal void AddBreakpoint(IBreakpointable breakpointable)
		{
			if (breakpointable.Breakpoint == null)
			{
				this.GetProjectContext().UndoManager.Execute(new BreakpointCommand(breakpointable));
			}
		}

		/// <summary>
		/// Sends each selected item to AddBreakpoint when UseFirst is set, else to HandleBreakpoint,
		/// which clears it (ExecuteToggleBreakpoint).
		/// </summary>
		private sealed class ViewRouter
		{
			public ProjectController Owner;
			public bool UseFirst;

			internal void Route(IBreakpointable breakpointable)
			{
				if (this.UseFirst)
				{
					this.Owner.AddBreakpoint(breakpointable);
				}
				else
				{
					this.Owner.HandleBreakpoint(breakpointable);
				}
			}
		}

		/// <summary>
		/// The material library: an image file is a texture material, a .zip of textures a PBR
		/// material (its maps found by their names, as the import does); choosing one applies it,
		/// through the project's own copy.
		/// </summary>
		private sealed class MaterialResourceLoader : ResourceListBase<MaterialBase>
		{
			public MaterialResourceLoader(ProjectController controller, IResourceLoader resourceLoader) : base(controller, resourceLoader)
			{
			}

			protected override void OnObjectSelected(MaterialBase material)
			{
				if (material != null)
				{
					base.GetHost().ApplyProjectMaterial(material);
				}
			}

			/// <summary>
			/// Unlike ImportMaterial, a .zip is built without the prompt, using the host window
			/// directly.
			/// </summary>
			protected override MaterialBase LoadFromResource(Publishing.IResourceFile resourceFile)
			{
				string fileName = resourceFile.FullyQualifiedPathName;
				try
				{
					if (string.Compare(Path.GetExtension(fileName), ".zip", true) != 0)
					{
						return new FileTextureMaterial(fileName, Path.GetFileNameWithoutExtension(fileName));
					}
					using (PBRMaterialBuilder builder = new PBRMaterialBuilder(fileName))
					{
						return builder.Build(base.GetHost().GetHostWindow());
					}
				}
				catch (Exception ex)
				{
					// One bad file does not stop the rest of the library from loading.
					base.GetHost().WriteLog("Exception loading material from '" + fileName + "'");
					// The exception is logged after the file name, and null is returned for the
					// failed file.
					base.GetHost().LogException(ex);
					return null;
				}
			}
		}

		/// <summary>
		/// The sky box library: a .ktx file is a cubic sky box, as the sky box import links one;
		/// choosing one applies it, adding it to the project's sky boxes.
		/// </summary>
		private sealed class SkyBoxResourceLoader : ResourceListBase<MaterialBase>
		{
			public SkyBoxResourceLoader(ProjectController controller, IResourceLoader resourceLoader) : base(controller, resourceLoader)
			{
			}

			protected override void OnObjectSelected(MaterialBase material)
			{
				if (material != null)
				{
					base.GetHost().ApplyProjectSkyBox(material);
				}
			}

			/// <summary>
			/// Files that are not .ktx (ignoring case) yield null instead of a sky box.
			/// </summary>
			protected override MaterialBase LoadFromResource(Publishing.IResourceFile resourceFile)
			{
				string fileName = resourceFile.FullyQualifiedPathName;
				if (string.Compare(Path.GetExtension(fileName), ".ktx", true) != 0)
				{
					return null;
				}
				return new CubicSkybox(fileName, Path.GetFileNameWithoutExtension(fileName), base.GetHost().GetServices(), false);
			}
		}

		/// <summary>The project's materials; choosing one applies it.</summary>
		private sealed class ProjectMaterialSelector : ObjectListBase<MaterialBase>
		{
			public ProjectMaterialSelector(ProjectController controller, ICollectionTracker<MaterialBase> materials) : base(controller, materials)
			{
			}

			protected override ICollectionTracker<MaterialBase> GetProjectObjectListFrom(FreeSpaceSteeringModel project)
			{
				return project?.MaterialSet;
			}

			/// <summary>
			/// Project materials cannot be edited in place here. EditObject shows them in the
			/// property grid instead.
			/// </summary>
			protected override bool ObjectsAreEditable => false;

			public override void EditObject(IBrowsableObject item)
			{
				GetHost().ShowInPropertyGrid(((ObjectItem)item).GetObject(), null);
			}

			/// <summary>
			/// Already a project object, so it is applied directly instead of through
			/// ApplyProjectMaterial's find-or-clone.
			/// </summary>
			public override void SelectObject(IBrowsableObject item)
			{
				GetHost().ApplyMaterial(((ObjectItem)item).GetObject());
			}
		}

		/// <summary>The project's sky boxes; choosing one applies it.</summary>
		private sealed class ProjectSkyBoxSelector : ObjectListBase<MaterialBase>
		{
			public ProjectSkyBoxSelector(ProjectController controller, ICollectionTracker<MaterialBase> skyBoxes) : base(controller, skyBoxes)
			{
			}

			protected override ICollectionTracker<MaterialBase> GetProjectObjectListFrom(FreeSpaceSteeringModel project)
			{
				return project?.SkyBoxMaterialSet;
			}

			protected override bool ObjectsAreEditable => false;

			/// <summary>
			/// Shows the sky box in the property grid with a null context.
			/// </summary>
			public override void EditObject(IBrowsableObject item)
			{
				GetHost().ShowInPropertyGrid(((ObjectItem)item).GetObject(), null);
			}

			/// <summary>
			/// Applied directly with ApplySkyBox, because it is already in the project's sky box
			/// set.
			/// </summary>
			public override void SelectObject(IBrowsableObject item)
			{
				GetHost().ApplySkyBox(((ObjectItem)item).GetObject());
			}
		}

		/// <summary>
		/// The sky box gallery's footer list, shown after the library and project sky boxes. No
		/// source feeds it, so it lists nothing.
		/// </summary>
		private sealed class FooterObjectListView : CompositeListView
		{
			/// <summary>
			/// Built over an empty list of views, so it shows no entries.
			/// </summary>
			public FooterObjectListView(ProjectController controller) : base(new List<IObjectListView>())
			{
			}
		}

		/// <summary>The sky box gallery's side list. No source feeds it, so it lists nothing.</summary>
		private sealed class SideObjectListView : CompositeListView
		{
			public SideObjectListView(ProjectController controller) : base(new List<IObjectListView>())
			{
			}
		}
	}
}
