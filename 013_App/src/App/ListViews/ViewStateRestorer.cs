/*
 * Collects saved view-state XML for runners and experiments while a project loads, then replays it
 * when the object is disposed, but only if a restore was requested. The load methods store each
 * "ViewInfo" element's outer XML as a string keyed by its owner. Dispose later re-parses each
 * string, makes the saved active run or experiment current, shows its saved view, and lets
 * persistable views read their own child elements. CreateContext builds the reading context for
 * that replay from the current model and the container store. RequestRestore and SetCurrentModel
 * must be called before Dispose; without RequestRestore, Dispose restores nothing.
 */
namespace App.ListViews {
	using System;
	using System.IO;
	using System.Xml;
	using System.Collections.Generic;

	using Dorvetec.DorvetecEnums;
	using global::Commands;
	using Containers;
	using AddInRegistry;
	using AddInContexts;
	using Parsing;
	using App.Experimentation;
	using App.ResourceLogs;
	using IContainerStore = global::Containers.IContainerStore;

	internal class ViewStateRestorer : IDisposable {
		readonly ProjectController project;
		readonly IContainerStore containerStore;
		AddInDataSource currentModel = null;
		/// <summary>
		/// Each load call overwrites this with context.L(), so the value from the last load is the
		/// one used; zero means none was recorded.
		/// </summary>
		int loadVersion = 0;
		bool restoreRequested = false;
		/// <summary>
		/// One XML string per runner; a later ViewInfo for the same runner replaces the earlier
		/// one, and the experiment map below works the same way.
		/// </summary>
		readonly Dictionary<ExperimentRunner, string> modelViewInfos = new Dictionary<ExperimentRunner, string>();
		readonly Dictionary<Experiment2, string> experimentViewInfos = new Dictionary<Experiment2, string>();

		public ViewStateRestorer(ProjectController project, IContainerStore containerStore) {
			this.project = project;
			this.containerStore = containerStore;
		}

		public void SetCurrentModel(AddInDataSource model) {
			currentModel = model;
		}

		public AddInDataSource CurrentModel() {
			return currentModel;
		}

		/// <summary>
		/// Returns true at once if the reader already sits on a ViewInfo element; otherwise it
		/// looks for ViewInfo inside a ModelViewInfo element, either at the reader's position or
		/// among that element's children.
		/// </summary>
		public bool LoadModelViewInfo(ExperimentRunner model, XmlReader reader, LoadContext context) {
			loadVersion = context.L();
			if (this.CaptureViewInfo(model, reader)) {
				return true;
			}
			return
				XmlHelper.A(reader, "ModelViewInfo", null,
					element =>
						this.CaptureViewInfo(model, reader) ||
						XmlHelper.A(element, context, (item, _) => this.CaptureViewInfo(model, item), true)
				)
			;
		}
		bool CaptureViewInfo(ExperimentRunner model, XmlReader reader) {
			if (reader.Name == "ViewInfo") {
				// ReadOuterXml moves the reader past the element, and the text is kept as a string
				// so Dispose can parse it again with a fresh reader.
				modelViewInfos[model] = reader.ReadOuterXml();
				return true;
			}
			return false;
		}

		public bool LoadExperimentViewInfo(Experiment2 experiment, XmlReader reader, LoadContext context) {
			loadVersion = context.L();
			if (this.CaptureViewInfo(experiment, reader)) {
				return true;
			}
			return
				XmlHelper.A(reader, "ExperimentViewInfo", null,
					element =>
						this.CaptureViewInfo(experiment, reader) ||
						XmlHelper.A(element, context, (item, _) => this.CaptureViewInfo(experiment, item), true)
				)
			;
		}
		bool CaptureViewInfo(Experiment2 experiment, XmlReader reader) {
			if (reader.Name == "ViewInfo") {
				experimentViewInfos[experiment] = reader.ReadOuterXml();
				return true;
			}
			return false;
		}

		public void RequestRestore() {
			restoreRequested = true;
		}

		/// <summary>
		/// Returns null when there is no current model or no container store, and every caller in
		/// Dispose passes that result on unchanged.
		/// </summary>
		LoadContext CreateContext() {
			LoadContext result = null;
			if (CurrentModel() != null && containerStore != null) {
				result = CurrentModel().CreateReadingContext();
				result.SetStreamStore(containerStore.StreamStore);
				// A zero version is skipped, so the context keeps whatever version
				// CreateReadingContext gave it.
				if (loadVersion != 0) {
					result.A(loadVersion);
				}
			}
			return result;
		}

		public void Dispose() {
			// Becomes true once any active run or experiment view is shown; the !setInitialView
			// guards stop later failures from resetting it.
			bool setInitialView = false;

			if (restoreRequested) {
				foreach (KeyValuePair<ExperimentRunner, string> entry in modelViewInfos) {
					ExperimentRunner model = entry.Key;
					using (StringReader text = new StringReader(entry.Value)) {
						using (XmlReader reader = XmlReader.Create(text, XmlSettings.ReaderSettings)) {
							reader.MoveToContent();
							LoadContext context = this.CreateContext();
							ModelViewManager modelViews = null;
							// The first handler reads the ViewInfo element's own values, and the
							// second handles each child element, returning true when the child was
							// consumed.
							XmlHelper.A(reader, "ViewInfo",
								element => {
									modelViews = project.GetModelViewContainerFor(model);

									bool activeView = false;
									XmlHelper.A(element, "ActiveModel", value => activeView = value);
									if (activeView) {
										project.SetActiveRun(model);
									}

									// Facility is kept when the element has no ActiveView value.
									ModelViewType viewType = ModelViewType.Facility;
									XmlHelper.A<ModelViewType>(element, "ActiveView", value => viewType = value);
									if (activeView) {
										bool viewFound = false;
										// If the saved view type is None or cannot be shown, fall
										// back to the Facility view.
										if (viewType != ModelViewType.None) {
											// A null result means the view was not shown, which
											// triggers the Facility fallback below.
											viewFound = project.ShowModelViewWithMode(viewType, ProjectController.ConfirmationResult.Decline) != null;
										}
										if (!viewFound) {
											viewFound = project.ShowModelViewWithMode(ModelViewType.Facility, ProjectController.ConfirmationResult.Decline) != null;
										}

										if (!setInitialView) {
											setInitialView = viewFound;
										}

										if (viewFound) {
											project.FocusActiveView(false);
											model.GetFacilityModel().Bw().b();
										}
									}
								},
								element => {
									// A CachedRoutes child sends each of its streams to the
									// geographic tools; any other child is offered to the views.
									if (XmlHelper.A(element, "CachedRoutes", null,
										routes => XmlHelper.A(routes, context, (name, stream) => modelViews.GetGeographicTools().a(stream)))) {
										return true;
									}
									bool found = false;
									((EnumSelectorBase<ModelViewType>)modelViews).A((ISelectionProvider item) => {
										IViewPersistable persistable = item as IViewPersistable;
										if (persistable != null && persistable.ReadFromXml(reader, context, modelViews)) {
											found = true;
										}
									});
									return found;
								}
							);
						}
					}
				}

				foreach (KeyValuePair<Experiment2, string> entry in experimentViewInfos) {
					Experiment2 experiment = entry.Key;
					using (StringReader text = new StringReader(entry.Value)) {
						using (XmlReader reader = XmlReader.Create(text, XmlSettings.ReaderSettings)) {
							reader.MoveToContent();
							LoadContext context = this.CreateContext();
							ExperimentViewSet experimentViews = null;
							XmlHelper.A(reader, "ViewInfo",
							element => {
								experimentViews = project.GetExperimentViewContainerFor(experiment);

								bool activeView = false;
								XmlHelper.A(reader, "ActiveExperiment", value => activeView = value);
								if (activeView) {
									project.SelectExperiment(experiment);
								}

								ExperimentViewType viewType = ExperimentViewType.Design;

								XmlHelper.A<ExperimentViewType>(element, "ActiveView", value => viewType = value);
								// Table views are not reopened here, and unlike model views there
								// is no fallback when the saved view cannot be shown.
								if (viewType != ExperimentViewType.Table && activeView) {
									bool viewFound =
										project.ShowExperimentViewWithMode(viewType, ProjectController.ConfirmationResult.Decline) != null;

									if (!setInitialView) {
										setInitialView = viewFound;
									}

									if (viewFound) {
										project.FocusActiveView(false);
									}
								}
							},
							element => {
								bool found = false;
								experimentViews.A((ISelectionProvider item) => {
									IViewPersistable persistable = item as IViewPersistable;
									// After one view accepts the element, the remaining views are
									// skipped.
									if (!found && persistable != null && persistable.ReadFromXml(reader, context, experimentViews)) {
										found = true;
									}
								});
								return found;
							});
						}
					}
				}
				// Nothing active could be shown, so open the Facility view of the first model if any
				// exists.
				if (!setInitialView && project.GetProjectContext().A().DXe.Count > 0) {
					// This fallback ignores whether the Facility view actually opened.
					ExperimentRunner first = project.GetProjectContext().A().DXe[0];
					project.SetActiveRun(first);
					project.ShowModelViewWithMode(ModelViewType.Facility, ProjectController.ConfirmationResult.Decline);
				}
			}
		}
	}
}
