/*
 * Keeps a tree of item objects in step with the project controller's current model, so that a tree
 * view can show the project, its top-level runs, each run's experiments and baseline runs, and the
 * symbols in the model's ExtensionStore. ProjectTreeModel owns RootItems and rebuilds the single
 * ProjectNode each time the controller reports a model change. Each node subscribes to model, run,
 * experiment or symbol events in its constructor and updates its own BindingList of children. It
 * then asks the attached ITreeView to expand, reposition and reveal the new node. Drag-reorder
 * requests go the other way: SetSubItemIndex on a parent turns a tree position into a model
 * position and executes an action through the project context's HUX. Nodes drop their
 * subscriptions only in Dispose, and disposal cascades down through the children.
 */
using AddInRegistry;
using App.Adapters;
using App.Caching;
using App.Commands;
using App.Diagnostics;
using App.Drawing;
using App.Experimentation;
using App.Facility;
using App.ListViews;
using App.Model2;
using Commands;
using Csv;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
namespace App.ResourceLogs
{
    /// <summary>
    /// Data model behind the project tree.
    /// </summary>
    internal sealed class ProjectTreeModel
    {
		/// <summary>
		/// Supplies the model, the engine flags, the command dispatcher and the views. It is set
		/// once in the constructor and never replaced.
		/// </summary>
		private ProjectController controller;
		/// <summary>
		/// Stays null until SetTreeView is called. Every view helper below does nothing while it is
		/// null, so the nodes built in the constructor get no expand or reveal calls.
		/// </summary>
		private ITreeView treeView;
		/// <summary>
		/// SaveSelection fills this pair from the controller's current view. Both stay null until
		/// then, and activating an item clears them again.
		/// </summary>
		private object savedView;
		private object savedViewState;
		/// <summary>
		/// Holds at most one ProjectNode, because the constructor and OnModelChanged each add a
		/// single node to an empty or just-cleared list. GetChildItems returns this list when asked
		/// for the children of the model object itself.
		/// </summary>
		public readonly BindingList<ITreeItem> RootItems = new BindingList<ITreeItem>();

		public event EventHandler<ItemBoundsEventArgs> ItemBoundsRequested;

		public ProjectTreeModel(ProjectController projectController)
		{
			controller = projectController;
			// Subscribing here means any later model swap goes through OnModelChanged, which
			// builds the root the same way as the lines below.
			controller.AddModelChanged(OnModelChanged);
			// With no current model the tree stays empty until a model change arrives.
			if (controller.GetProjectContext().A() != null)
			{
				ProjectNode projectNode = new ProjectNode(controller.GetProjectContext().A(), this);
				RootItems.Add(projectNode);
				projectNode.BuildChildren();
			}
		}

		public void SetTreeView(ITreeView view)
		{
			treeView = view;
		}

		public ProjectController Project
		{
			get
			{
				return controller;
			}
		}

		/// <summary>
		/// ReorderItem, ShowItem, ExpandNode and ClearTreeSelection are how nodes reach the view.
		/// The nodes' own lists stay the data source whether or not a view is attached.
		/// </summary>
		internal void ReorderItem(ITreeItem item, int index)
		{
			if (treeView != null)
			{
				treeView.SetItemParentIndex(item, index);
			}
		}

		internal void ShowItem(ITreeItem item)
		{
			if (treeView != null)
			{
				treeView.EnsureItemVisible(item);
			}
		}

		internal void ExpandNode(ITreeItem item)
		{
			if (treeView != null)
			{
				treeView.ExpandItem(item);
			}
		}

		internal void ClearTreeSelection()
		{
			if (treeView != null)
			{
				treeView?.ClearSelection();
			}
		}

		/// <summary>
		/// The old ProjectNode is disposed first, so its handlers and those of all its descendants
		/// detach from the previous model before the list is cleared. A new root is then built for
		/// the current model, and the view is told through ProjectLoaded. If the new model is null,
		/// the tree stays empty and ProjectLoaded is not called.
		/// </summary>
		private void OnModelChanged(FreeSpaceSteeringModel model)
		{
			ProjectNode oldNode = RootItems.OfType<ProjectNode>().FirstOrDefault();
			if (oldNode != null)
			{
				oldNode.Dispose();
			}
			RootItems.Clear();
			if (controller.GetProjectContext().A() != null)
			{
				ProjectNode projectNode = new ProjectNode(controller.GetProjectContext().A(), this);
				RootItems.Add(projectNode);
				projectNode.BuildChildren();
				if (treeView != null)
				{
					treeView.ProjectLoaded();
				}
			}
		}

		/// <summary>
		/// Pairs with RestoreSelection: the controller fills both out values, and RestoreSelection
		/// reapplies them only if at least one of them is non-null.
		/// </summary>
		internal void SaveSelection()
		{
			controller.GetCurrentView(out savedView, out savedViewState);
		}

		internal void RestoreSelection()
		{
			if (HasSavedSelection())
			{
				controller.ApplyViewType(savedView, savedViewState);
			}
		}

		private void ClearSavedSelection()
		{
			savedView = null;
			savedViewState = null;
		}

		internal bool HasSavedSelection()
		{
			return savedView != null || savedViewState != null;
		}

		/// <summary>
		/// Navigation runs inside the dispatcher's execution scope, opened with
		/// DorvetecCommand.None and closed by the using block even if NavigateTo throws. The saved
		/// selection is discarded and the toggle state reset whether or not the item was navigable.
		/// A later RestoreSelection therefore does nothing until SaveSelection runs again.
		/// </summary>
		public void OnItemActivated(ITreeItem item)
		{
			if (item is INavigable navigable)
			{
				using (controller.GetCommandDispatcher().BeginExecution(DorvetecCommand.None))
				{
					navigable.NavigateTo();
				}
			}
			ClearSavedSelection();
			controller.ResetToggleState();
		}

		/// <summary>
		/// The root ProjectNode has no parent, so it cannot be reordered. Any other item passes the
		/// request to its parent, which decides whether the move becomes a model action.
		/// </summary>
		public void ReorderSubItem(ITreeItem item, int index)
		{
			if (item.ParentID == null)
			{
				return;
			}
			item.ParentID.SetSubItemIndex(item, index);
		}

		/// <summary>
		/// Maps a model object to its tree node and asks the view for that node's rectangle. A
		/// FreeSpaceSteeringModel maps to the root node, an ExperimentRunner to a top-level run
		/// node or to a node one level inside some run's Baselines folder, and an Experiment2 to a
		/// node inside some Experiments folder. Returns Rectangle.Empty when no handler is attached
		/// or no node matches.
		/// </summary>
		internal Rectangle GetItemBounds(object target)
		{
			if (ItemBoundsRequested != null)
			{
				ITreeItem found = null;
				ProjectNode projectNode = RootItems.OfType<ProjectNode>().FirstOrDefault();
				if (target is FreeSpaceSteeringModel)
				{
					found = projectNode;
				}
				else if (target is ExperimentRunner && projectNode != null)
				{
					foreach (ITreeItem item in projectNode.SubItems)
					{
						if (item is ElementNode elementNode)
						{
							if (elementNode.Element == target)
							{
								found = elementNode;
								break;
							}
							foreach (ITreeItem child in elementNode.SubItems)
							{
								if (!(child is BaselinesFolder))
								{
									continue;
								}
								foreach (ElementNode baselineNode in child.SubItems.OfType<ElementNode>())
								{
									if (baselineNode != null && baselineNode.Element == target)
									{
										found = baselineNode;
										break;
									}
								}
							}
						}
					}
				}
				else if (target is Experiment2 && projectNode != null)
				{
					foreach (ITreeItem item in projectNode.SubItems)
					{
						if (!(item is ElementNode elementNode))
						{
							continue;
						}
						foreach (ITreeItem child in elementNode.SubItems)
						{
							if (!(child is ExperimentsFolder))
							{
								continue;
							}
							foreach (ExperimentNode experimentNode in child.SubItems.OfType<ExperimentNode>())
							{
								if (experimentNode != null && experimentNode.Experiment == target)
								{
									found = experimentNode;
									break;
								}
							}
						}
					}
				}
				// Handlers write into Bounds on the shared args object, which is read back after
				// the event returns. If no handler sets it, the default Rectangle is returned.
				if (found != null)
				{
					ItemBoundsEventArgs args = new ItemBoundsEventArgs(found);
					ItemBoundsRequested(this, args);
					return args.Bounds;
				}
			}
			return Rectangle.Empty;
		}

		/// <summary>
		/// The tree view uses the model object itself as the hidden root key. Experiment and symbol
		/// nodes return null SubItems, so they report no children. The BindingList children of the
		/// other nodes pass the IList cast.
		/// </summary>
		public IList GetChildItems(object item)
		{
			if (item == this)
			{
				return RootItems;
			}
			return (item as ITreeItem)?.SubItems as IList;
		}

		/// <summary>
		/// The column is ignored: every column shows the item's Name, and anything that is not an
		/// ITreeItem gives null.
		/// </summary>
		public object GetItemName(object item, string column)
		{
			return (item as ITreeItem)?.Name;
		}

		/// <summary>
		/// Carries one request from GetItemBounds to the view. Item is fixed at construction, and
		/// the handler writes its answer into Bounds.
		/// </summary>
		public class ItemBoundsEventArgs : EventArgs
		{
			private ITreeItem item;
			private Rectangle bounds;

            public Rectangle Bounds
			{
				get
				{
					return bounds;
				}
				set
				{
					bounds = value;
				}
			}

            public ITreeItem Item
			{
				get
				{
					return item;
				}
			}

			public ItemBoundsEventArgs(ITreeItem item)
			{
				this.item = item;
			}
		}

		/// <summary>
		/// Root node for the loaded model. Its children are ElementNodes for the top-level runs, in
		/// model order, followed by a single SymbolsFolder when the store has symbols.
		/// </summary>
		internal class ProjectNode : ITreeItem, INotifyPropertyChanged, IDisposable, INavigable
		{
			private FreeSpaceSteeringModel model;
			private static readonly PropertyChangedEventArgs NamePropertyChanged = new PropertyChangedEventArgs("Name");
			private ProjectTreeModel projectTree;
			/// <summary>
			/// Holds the top-level run nodes in the same relative order as their runs in model.DXe,
			/// then the SymbolsFolder if there is one. Dispose sets it to null.
			/// </summary>
			private BindingList<ITreeItem> subItems;

			public event PropertyChangedEventHandler PropertyChanged;

            internal FreeSpaceSteeringModel Model
			{
				get
				{
					return model;
				}
			}

			/// <summary>
			/// Hooks the run add, move and remove events and the data source change, which
			/// refreshes Name. If the model has an ExtensionStore, it also hooks symbol insert and
			/// remove so that the SymbolsFolder can appear and disappear. Dispose undoes each of
			/// these subscriptions.
			/// </summary>
			public ProjectNode(FreeSpaceSteeringModel projectModel, ProjectTreeModel tree)
			{
				model = projectModel;
				((AddInDataSource)model).A(new EventHandler<ItemEventArgs>(OnRunAdded));
				((AddInDataSource)model).A(new Action<ExperimentRunner, int>(OnRunMoved));
				((AddInDataSource)model).A(new Action<ExperimentRunner>(OnRunRemoved));
				((AddInDataSource)model).A(new Action<AddInDataSource>(OnSourceChanged));
				if (model.ExtensionStore != null)
				{
					model.ExtensionStore.Inserted += OnSymbolInserted;
					model.ExtensionStore.Removed += OnSymbolRemoved;
				}
				projectTree = tree;
				subItems = new BindingList<ITreeItem>();
			}

			/// <summary>
			/// A run gets a node only when it has no parent run and either the engine's aJ() is
			/// true or the run reports IsEnabled(). Child runs appear as baselines under their
			/// parent's ElementNode. Each node builds its own subtree as soon as it is added.
			/// </summary>
			internal void BuildChildren()
			{
				for (int i = 0; i < model.Bh(); i++)
				{
					if (projectTree.Project.GetEngine().aJ() || model.c(i).IsEnabled())
					{
						if (!model.c(i).HasParentRun())
						{
							ElementNode elementNode = new ElementNode(this, model, model.c(i), projectTree);
							subItems.Add(elementNode);
							elementNode.BuildChildren();
						}
					}
				}
				// The SymbolsFolder is added only when the engine's aK() is true, the store exists
				// and it holds at least one symbol. It goes after the run nodes.
				if (!projectTree.Project.GetEngine().aK() || model.ExtensionStore == null || model.ExtensionStore.Number <= 0)
				{
					return;
				}
				SymbolsFolder symbolsFolder = new SymbolsFolder(this, model, projectTree);
				subItems.Add(symbolsFolder);
				symbolsFolder.BuildSymbolNodes();
			}

			/// <summary>
			/// Undoes every subscription made in the constructor, then disposes each child, which
			/// in turn detaches its own handlers. subItems is left null afterwards.
			/// </summary>
			public void Dispose()
			{
				model.a(new EventHandler<ItemEventArgs>(OnRunAdded));
				model.a(new Action<ExperimentRunner, int>(OnRunMoved));
				model.a(new Action<ExperimentRunner>(OnRunRemoved));
				((AddInDataSource)model).a(new Action<AddInDataSource>(OnSourceChanged));
				if (model.ExtensionStore != null)
				{
					model.ExtensionStore.Inserted -= OnSymbolInserted;
					model.ExtensionStore.Removed -= OnSymbolRemoved;
				}
				if (subItems != null)
				{
					foreach (ITreeItem item in subItems)
					{
						item.Dispose();
					}
					subItems = null;
				}
			}

			private void OnSourceChanged(AddInDataSource source)
			{
				OnPropertyChanged(NamePropertyChanged);
			}

			/// <summary>
			/// The folder is created only on the change to exactly one symbol; later inserts are
			/// handled by the folder's own handler. BuildSymbolNodes fills the folder from the
			/// store, then the folder and its first node are expanded and scrolled into view.
			/// </summary>
			private void OnSymbolInserted(object sender, EventArgs e)
			{
				if (model.ExtensionStore.Number == 1)
				{
					SymbolsFolder symbolsFolder = new SymbolsFolder(this, model, projectTree);
					subItems.Add(symbolsFolder);
					symbolsFolder.BuildSymbolNodes();
					projectTree.ExpandNode(symbolsFolder);
					projectTree.ExpandNode(symbolsFolder.SubItems.First());
					projectTree.ShowItem(symbolsFolder.SubItems.First());
				}
			}

			/// <summary>
			/// When the last symbol is gone, the whole folder is disposed and removed. The position
			/// returned by SequenceHelper.A is used for both steps.
			/// </summary>
			private void OnSymbolRemoved(object sender, EventArgs e)
			{
				if (model.ExtensionStore.Number == 0)
				{
					int index = SequenceHelper.A(subItems, item => item is SymbolsFolder);
					subItems[index].Dispose();
					subItems.RemoveAt(index);
				}
			}

			private void OnRunAdded(object sender, ItemEventArgs e)
			{
				AddRunNode(e.Item());
			}

			/// <summary>
			/// Child runs are skipped here because their parent ElementNode adds them as baselines.
			/// The insert position counts the top-level runs that come before this run in
			/// model.DXe. Example: with DXe = [A, B (child of A), C, D], run D gives index 2 and
			/// lands after the nodes for A and C.
			/// </summary>
			private void AddRunNode(ExperimentRunner run)
			{
				if (run.HasParentRun())
				{
					return;
				}
				int index = 0;
				foreach (ExperimentRunner item in model.DXe.Where(candidate => !candidate.HasParentRun()))
				{
					if (item == run)
					{
						break;
					}
					index++;
				}
				ElementNode elementNode = new ElementNode(this, model, run, projectTree);
				subItems.Insert(index, elementNode);
				// The root is expanded first, so the new node has a visible parent before it is
				// repositioned and revealed.
				projectTree.ExpandNode(this);
				projectTree.ReorderItem(elementNode, index);
				projectTree.ExpandNode(elementNode);
				projectTree.ShowItem(elementNode);
				elementNode.BuildChildren();
			}

			/// <summary>
			/// Acts only on top-level runs that already have a node, and only when the run's new
			/// position among top-level runs is below the current child count. The node is then
			/// rebuilt by removing it and adding it again at its recomputed position.
			/// </summary>
			private void OnRunMoved(ExperimentRunner run, int index)
			{
				if (run.HasParentRun())
				{
					return;
				}
				ElementNode elementNode = subItems.OfType<ElementNode>().FirstOrDefault(node => node.Element == run);
				if (elementNode == null)
				{
					return;
				}
				int newIndex = model.DXe.Where(candidate => !candidate.HasParentRun()).ToList().IndexOf(run);
				if (newIndex < 0 || newIndex >= subItems.Count())
				{
					return;
				}
				RemoveRunNode(run);
				AddRunNode(run);
				projectTree.ExpandNode(this);
				projectTree.ReorderItem(elementNode, newIndex);
			}

			private void OnRunRemoved(ExperimentRunner run)
			{
				RemoveRunNode(run);
			}

			/// <summary>
			/// Disposes and removes the first node whose Element is the run. The break right after
			/// Remove matters because continuing a foreach over a list that has just changed throws
			/// InvalidOperationException.
			/// </summary>
			private void RemoveRunNode(ExperimentRunner run)
			{
				foreach (ITreeItem item in subItems)
				{
					if (item is ElementNode elementNode && elementNode.Element == run)
					{
						elementNode.Dispose();
						subItems.Remove(elementNode);
						break;
					}
				}
			}

			public string Name
			{
				get
				{
					return model.Name;
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return subItems;
				}
			}

			/// <summary>
			/// Turns a drop position in the tree into a model position. The target slot must hold
			/// an ElementNode: its run's index in model.DXe becomes newIndex, and the dragged run's
			/// own DXe index becomes oldIndex. Example: DXe = [R0, R1 (child of R0), R2] shows the
			/// nodes [R0, R2]; dropping R2 at tree index 0 gives newIndex 0 and oldIndex 2. No node
			/// list is changed here; the tree moves only through the run event handlers above.
			/// </summary>
			public void SetSubItemIndex(ITreeItem item, int index)
			{
				if (!(item is ElementNode movedNode))
				{
					return;
				}
				if (index < 0 || index >= subItems.Count)
				{
					return;
				}
				int oldIndex = model.DXe.IndexOf(movedNode.Element);
				if (oldIndex < 0)
				{
					return;
				}
				// A drop onto the SymbolsFolder, or onto any item that is not a run, is ignored.
				if (!(subItems[index] is ElementNode targetNode))
				{
					return;
				}
				int newIndex = model.DXe.IndexOf(targetNode.Element);
				if (newIndex >= 0 && newIndex < model.DXe.Count)
				{
					projectTree.Project.GetProjectContext().HUX.Execute(new AssignValueAction(this, movedNode.Element, newIndex, oldIndex));
				}
			}

			public Image Icon
			{
				get
				{
					return model.Bc();
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKb;
				}
			}

			public bool Active
			{
				get
				{
					return projectTree.Project.IsRunStateActive();
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return null;
				}
			}

			/// <summary>
			/// The image list position is the numeric value of PanelKind, here and in every other
			/// node type in this file.
			/// </summary>
			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			/// <summary>
			/// Opens the Models project view only when the engine's aM() is true; otherwise
			/// activating the root does nothing.
			/// </summary>
			public void NavigateTo()
			{
				if (projectTree.Project.GetEngine().aM())
				{
					projectTree.Project.ShowProjectView(ProjectViewType.Models);
				}
			}

			private void OnPropertyChanged(PropertyChangedEventArgs args)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, args);
				}
			}
		}

		/// <summary>
		/// Node for one run, used both at top level and inside a parent's Baselines folder. Its
		/// children are an optional Experiments folder kept at index 0 and an optional Baselines
		/// folder after it. Each folder is created when its first child arrives and removed when it
		/// empties.
		/// </summary>
		internal class ElementNode : ITreeItem, INotifyPropertyChanged, IDisposable, INavigable
		{
			private FreeSpaceSteeringModel model;
			private static readonly PropertyChangedEventArgs NamePropertyChanged = new PropertyChangedEventArgs("Name");
			private ITreeItem parent;
			private ExperimentRunner element;
			private ProjectTreeModel projectTree;
			/// <summary>
			/// Null whenever the run has no experiment nodes. The add, move and remove paths each
			/// test it to decide where to look.
			/// </summary>
			private ExperimentsFolder experimentsFolder;
			private BaselinesFolder baselinesFolder;
			private BindingList<ITreeItem> subItems;

			public event PropertyChangedEventHandler PropertyChanged;

			/// <summary>
			/// Listens to model run events to track child runs as baselines. It also listens to the
			/// run's own events to refresh its name and to add, move and remove experiments.
			/// Baseline nodes are ElementNodes too, so each one tracks its own child runs in the
			/// same way.
			/// </summary>
			public ElementNode(ITreeItem parentItem, FreeSpaceSteeringModel projectModel, ExperimentRunner run, ProjectTreeModel tree)
			{
				model = projectModel;
				parent = parentItem;
				element = run;
				projectTree = tree;
				((AddInDataSource)model).A(new EventHandler<ItemEventArgs>(OnRunAdded));
				((AddInDataSource)model).A(new Action<ExperimentRunner, int>(OnRunMoved));
				((AddInDataSource)model).A(new Action<ExperimentRunner>(OnRunRemoved));
				element.AddCompleted(new Action<ExperimentRunner>(OnElementChanged));
				element.GetFacilityModel().AddChangedHandler(new EventHandler<FacilityModel.NameChangedArgs>(OnElementNameChanged));
				element.AddMoved(new Action<ExperimentRunner>(OnElementChanged));
				element.AddReplacementRequested(new EventHandler<ElementChildEventArgs>(OnExperimentAdded));
				element.AddCompleted(new Action<Experiment2, int>(OnExperimentMoved));
				element.AddCompleted(new Action<Experiment2>(OnExperimentRemoved));
				subItems = new BindingList<ITreeItem>();
			}

			/// <summary>
			/// Experiments are added at their positions in GetExperiments, so the folder order
			/// matches the run's experiment list. Baselines are then added in model.DXe order, and
			/// AddBaselineNode computes each position from model.DXe.
			/// </summary>
			internal void BuildChildren()
			{
				for (int i = 0; i < element.GetExperiments().Count; i++)
				{
					AddExperimentNode(i, element.GetExperiments()[i]);
				}
				foreach (ExperimentRunner run in model.DXe.Where(IsChildRun))
				{
					AddBaselineNode(-1, run);
				}
			}

			/// <summary>
			/// Undoes the subscriptions and disposes every child. Both folders are also in
			/// subItems, so the loop disposes them first. Their own Dispose then finds subItems
			/// null on the second call and does nothing, and the fields are cleared.
			/// </summary>
			public void Dispose()
			{
				model.a(new EventHandler<ItemEventArgs>(OnRunAdded));
				model.a(new Action<ExperimentRunner, int>(OnRunMoved));
				model.a(new Action<ExperimentRunner>(OnRunRemoved));
				element.RemoveReplacementRequested(new EventHandler<ElementChildEventArgs>(OnExperimentAdded));
				element.RemoveCompleted(new Action<Experiment2, int>(OnExperimentMoved));
				element.RemoveCompleted(new Action<Experiment2>(OnExperimentRemoved));
				element.GetFacilityModel().RemoveChangedHandler(new EventHandler<FacilityModel.NameChangedArgs>(OnElementNameChanged));
				element.RemoveMoved(new Action<ExperimentRunner>(OnElementChanged));
				element.RemoveMoved(new Action<ExperimentRunner>(OnElementChanged));
				if (subItems != null)
				{
					foreach (ITreeItem item in subItems)
					{
						item.Dispose();
					}
					subItems = null;
				}
				if (experimentsFolder != null)
				{
					experimentsFolder.Dispose();
					experimentsFolder = null;
				}
				if (baselinesFolder != null)
				{
					baselinesFolder.Dispose();
					baselinesFolder = null;
				}
			}

			private void OnElementChanged(ExperimentRunner run)
			{
				OnPropertyChanged(NamePropertyChanged);
			}

			private void OnElementNameChanged(object sender, FacilityModel.NameChangedArgs e)
			{
				OnPropertyChanged(NamePropertyChanged);
			}

			/// <summary>
			/// Only child runs of this node's run are taken. AddBaselineNode then places each one
			/// according to model order.
			/// </summary>
			private void OnRunAdded(object sender, ItemEventArgs e)
			{
				if (e.Item().IsChildOf(element))
				{
					AddBaselineNode(e.Index(), e.Item());
				}
			}

			private void OnRunMoved(ExperimentRunner run, int index)
			{
				if (run.IsChildOf(element))
				{
					MoveBaselineNode(run, index);
				}
			}

			/// <summary>
			/// subItems is null after Dispose, and this check keeps a late event from touching the
			/// disposed list.
			/// </summary>
			private void OnRunRemoved(ExperimentRunner run)
			{
				if (subItems != null)
				{
					RemoveBaselineNode(run);
				}
			}

			/// <summary>
			/// New experiment nodes are added only while the engine's aj() is true. The event's
			/// index is used as the position inside the Experiments folder.
			/// </summary>
			private void OnExperimentAdded(object sender, ElementChildEventArgs e)
			{
				if (projectTree.Project.GetEngine().aj())
				{
					AddExperimentNode(e.GetIndex(), e.GetSource());
				}
			}

			private void OnExperimentMoved(Experiment2 experiment, int index)
			{
				MoveExperimentNode(experiment, index);
			}

			private void OnExperimentRemoved(Experiment2 experiment)
			{
				if (subItems != null)
				{
					RemoveExperimentNode(experiment);
				}
			}

			/// <summary>
			/// The Experiments folder is created on demand at index 0, ahead of any Baselines
			/// folder, and the view is told to put it there. Example: a run showing only
			/// [Baselines] shows [Experiments, Baselines] after its first experiment is added. The
			/// index is used as given, so it must be from 0 to the folder's current count or Insert
			/// throws.
			/// </summary>
			private void AddExperimentNode(int index, Experiment2 experiment)
			{
				if (experimentsFolder == null)
				{
					experimentsFolder = new ExperimentsFolder(this, projectTree);
					subItems.Insert(0, experimentsFolder);
					projectTree.ExpandNode(this);
					projectTree.ReorderItem(experimentsFolder, 0);
				}
				ExperimentNode experimentNode = new ExperimentNode(experimentsFolder, experiment, projectTree);
				experimentsFolder.SubItems.Insert(index, experimentNode);
				projectTree.ExpandNode(experimentsFolder);
				projectTree.ReorderItem(experimentNode, index);
				projectTree.ShowItem(experimentNode);
			}

			/// <summary>
			/// Only asks the view to move the node; the order of the folder's list is left
			/// unchanged.
			/// </summary>
			private void MoveExperimentNode(Experiment2 experiment, int index)
			{
				ExperimentNode experimentNode = ((experimentsFolder == null) ? subItems : experimentsFolder.SubItems).OfType<ExperimentNode>().FirstOrDefault(node => node.Experiment == experiment);
				if (experimentNode != null)
				{
					projectTree.ReorderItem(experimentNode, index);
				}
			}

			/// <summary>
			/// Removing the last experiment also removes and disposes the folder and clears the
			/// field. The next AddExperimentNode then creates a new folder at index 0.
			/// </summary>
			private void RemoveExperimentNode(Experiment2 experiment)
			{
				if (experimentsFolder != null)
				{
					ExperimentNode experimentNode = experimentsFolder.SubItems.OfType<ExperimentNode>().FirstOrDefault(node => node.Experiment == experiment);
					if (experimentNode != null)
					{
						experimentNode.Dispose();
						experimentsFolder.SubItems.Remove(experimentNode);
						if (experimentsFolder.SubItems.Count == 0)
						{
							subItems.Remove(experimentsFolder);
							experimentsFolder.Dispose();
							experimentsFolder = null;
						}
					}
				}
				else
				{
					ExperimentNode experimentNode = subItems.OfType<ExperimentNode>().FirstOrDefault(node => node.Experiment == experiment);
					if (experimentNode != null)
					{
						experimentNode.Dispose();
						subItems.Remove(experimentNode);
					}
				}
			}

			/// <summary>
			/// The Baselines folder goes at index 1 when an Experiments folder exists, otherwise at
			/// 0. The insert position is the number of this run's child runs that come before the
			/// new run in model.DXe. Example: with DXe = [P, X (child of P), Q, Y (child of P)],
			/// run Y gets index 1, after X. The new baseline node then builds its own experiments
			/// and baselines.
			/// </summary>
			private void AddBaselineNode(int index, ExperimentRunner run)
			{
				if (baselinesFolder == null)
				{
					baselinesFolder = new BaselinesFolder(this, projectTree);
					int folderIndex = ((experimentsFolder != null) ? 1 : 0);
					subItems.Insert(folderIndex, baselinesFolder);
					projectTree.ExpandNode(this);
					projectTree.ReorderItem(baselinesFolder, folderIndex);
				}
				ElementNode baselineNode = new ElementNode(baselinesFolder, model, run, projectTree);
				index = 0;
				foreach (ExperimentRunner item in model.DXe.Where(IsChildRunOfElement))
				{
					if (item == baselineNode.Element)
					{
						break;
					}
					index++;
				}
				baselinesFolder.SubItems.Insert(index, baselineNode);
				projectTree.ExpandNode(baselinesFolder);
				projectTree.ReorderItem(baselineNode, index);
				projectTree.ShowItem(baselineNode);
				baselineNode.BuildChildren();
			}

			/// <summary>
			/// Looks in the Baselines folder, or in subItems when there is no folder. Example: with
			/// children [X, Y], if DXe now lists Y before X, Y gets newIndex 0 and is moved both in
			/// the list and in the view.
			/// </summary>
			private void MoveBaselineNode(ExperimentRunner run, int index)
			{
				IList<ITreeItem> list = ((baselinesFolder == null) ? subItems : baselinesFolder.SubItems);
				ElementNode baselineNode = list.OfType<ElementNode>().FirstOrDefault(node => node.Element == run);
				if (baselineNode == null)
				{
					return;
				}
				int newIndex = model.DXe.Where(candidate => candidate.IsChildOf(element)).ToList().IndexOf(run);
				if (newIndex >= 0 && newIndex < list.Count())
				{
					list.Remove(baselineNode);
					list.Insert(newIndex, baselineNode);
					projectTree.ReorderItem(baselineNode, newIndex);
				}
			}

			/// <summary>
			/// Works like RemoveExperimentNode: emptying the Baselines folder removes, disposes and
			/// forgets the folder.
			/// </summary>
			private void RemoveBaselineNode(ExperimentRunner run)
			{
				if (baselinesFolder != null)
				{
					ElementNode baselineNode = baselinesFolder.SubItems.OfType<ElementNode>().FirstOrDefault(node => node.Element == run);
					if (baselineNode != null)
					{
						baselineNode.Dispose();
						baselinesFolder.SubItems.Remove(baselineNode);
						if (baselinesFolder.SubItems.Count == 0)
						{
							subItems.Remove(baselinesFolder);
							baselinesFolder.Dispose();
							baselinesFolder = null;
						}
					}
				}
				else
				{
					ElementNode baselineNode = subItems.OfType<ElementNode>().FirstOrDefault(node => node.Element == run);
					if (baselineNode != null)
					{
						baselineNode.Dispose();
						subItems.Remove(baselineNode);
					}
				}
			}

			public ExperimentRunner Element
			{
				get
				{
					return element;
				}
			}

			public string Name
			{
				get
				{
					return element.Name;
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return subItems;
				}
			}

			public void SetSubItemIndex(ITreeItem item, int index)
			{
			}

			public Image Icon
			{
				get
				{
					return element.Icon;
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKC;
				}
			}

			public bool Active
			{
				get
				{
					return projectTree.Project.ActiveRun == element;
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return parent;
				}
			}

			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			/// <summary>
			/// Returns early when the run has no model or is no longer in its model's DXe, because
			/// the ?. chain then gives null, which is not true. The long-operation scope may be
			/// null; a using block accepts a null resource and skips Dispose. The view type stays
			/// Facility unless there is an active run whose CompareCandidates contain this run. In
			/// that case it comes from the model view container's b with CurrentView(). The view is
			/// focused only when ShowModelView returns non-null.
			/// </summary>
			public void NavigateTo()
			{
				if (element.Model?.DXe.Contains(element) != true)
				{
					return;
				}
				using (projectTree?.Project?.GetHostWindow()?.NotifyInLongOperation())
				{
					ModelViewType modelViewType = ModelViewType.Facility;
					ProjectController controller = projectTree.Project;
					if (controller.ActiveRun != null && controller.CompareCandidates(controller.ActiveRun).Contains(element))
					{
						modelViewType = controller.GetModelViewContainer().b(controller.CurrentView());
					}
					controller.SetActiveRun(element);
					if (controller.ShowModelView(modelViewType) != null)
					{
						controller.FocusActiveView(false);
					}
				}
			}

			private void OnPropertyChanged(PropertyChangedEventArgs args)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, args);
				}
			}

			private bool IsChildRun(ExperimentRunner run)
			{
				return run.IsChildOf(element);
			}

			private bool IsChildRunOfElement(ExperimentRunner run)
			{
				return run.IsChildOf(element);
			}
		}

		/// <summary>
		/// Leaf node for one experiment inside an Experiments folder. It has no children and passes
		/// on the experiment's PropertyChanged events.
		/// </summary>
		private class ExperimentNode : ITreeItem, INotifyPropertyChanged, IDisposable, INavigable
		{
			private Experiment2 experiment;
			private ExperimentsFolder folder;
			private ProjectTreeModel projectTree;

			public event PropertyChangedEventHandler PropertyChanged;

			public Experiment2 Experiment
			{
				get
				{
					return experiment;
				}
			}

			public ExperimentNode(ExperimentsFolder parentFolder, Experiment2 nodeExperiment, ProjectTreeModel tree)
			{
				experiment = nodeExperiment;
				folder = parentFolder;
				projectTree = tree;
				experiment.PropertyChanged += OnExperimentPropertyChanged;
			}

			/// <summary>
			/// The original sender is passed on instead of this node, so listeners receive the
			/// experiment's own sender.
			/// </summary>
			private void OnExperimentPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(sender, e);
				}
			}

			public void Dispose()
			{
				experiment.PropertyChanged -= OnExperimentPropertyChanged;
			}

			public string Name
			{
				get
				{
					return experiment.Name;
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return null;
				}
			}

			public void SetSubItemIndex(ITreeItem item, int index)
			{
			}

			public Image Icon
			{
				get
				{
					return null;
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKD;
				}
			}

			public bool Active
			{
				get
				{
					return projectTree.Project.GetActiveExperiment() == experiment;
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return folder;
				}
			}

			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			/// <summary>
			/// Selects the experiment in the project, then opens the Design experiment view.
			/// </summary>
			public void NavigateTo()
			{
				projectTree.Project.SelectExperiment(experiment);
				projectTree.Project.ShowExperimentView(ExperimentViewType.Design);
			}
		}

		/// <summary>
		/// Fixed-name container under an ElementNode. Its PropertyChanged accessors are empty, so
		/// subscribers are never notified; its name never changes.
		/// </summary>
		private class ExperimentsFolder : ITreeItem, INotifyPropertyChanged, IDisposable
		{
			private ElementNode owner;
			private BindingList<ITreeItem> subItems;
			private ProjectTreeModel projectTree;

			public ExperimentsFolder(ElementNode ownerNode, ProjectTreeModel tree)
			{
				owner = ownerNode;
				projectTree = tree;
				subItems = new BindingList<ITreeItem>();
			}

			public string Name
			{
				get
				{
					return "Experiments";
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return subItems;
				}
			}

			/// <summary>
			/// The tree index goes straight to MoveElementAction together with the owning run. This
			/// works because ElementNode inserts experiment nodes at their positions in the run's
			/// experiment list.
			/// </summary>
			public void SetSubItemIndex(ITreeItem item, int index)
			{
				if (item is ExperimentNode experimentNode)
				{
					projectTree.Project.GetProjectContext().HUX.Execute(new MoveElementAction(owner.Element, experimentNode.Experiment, index));
				}
			}

			public Image Icon
			{
				get
				{
					return null;
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKc;
				}
			}

			public bool Active
			{
				get
				{
					return false;
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return owner;
				}
			}

			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			public event PropertyChangedEventHandler PropertyChanged
			{
				add
				{
				}
				remove
				{
				}
			}

			/// <summary>
			/// This can run twice, once from the owner's child loop and once through the owner's
			/// field; the null check makes the second call do nothing.
			/// </summary>
			public void Dispose()
			{
				if (subItems != null)
				{
					foreach (ITreeItem item in subItems)
					{
						item.Dispose();
					}
					subItems = null;
				}
			}
		}

		/// <summary>
		/// Container for the child runs of its owner. Each child is an ElementNode with its own
		/// subtree.
		/// </summary>
		private class BaselinesFolder : ITreeItem, INotifyPropertyChanged, IDisposable
		{
			private ElementNode owner;
			private BindingList<ITreeItem> subItems;
			private ProjectTreeModel projectTree;

			public BaselinesFolder(ElementNode ownerNode, ProjectTreeModel tree)
			{
				owner = ownerNode;
				projectTree = tree;
				subItems = new BindingList<ITreeItem>();
			}

			public string Name
			{
				get
				{
					return "Baselines";
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return subItems;
				}
			}

			/// <summary>
			/// Uses the same translation as ProjectNode.SetSubItemIndex. Here the indices come from
			/// the DXe of the project context's current A() model, and the owner's run is passed to
			/// AssignPropertyAction. Targets that are not runs and drops outside the range are
			/// ignored.
			/// </summary>
			public void SetSubItemIndex(ITreeItem item, int index)
			{
				if (!(item is ElementNode movedNode))
				{
					return;
				}
				if (index < 0 || index >= subItems.Count)
				{
					return;
				}
				int oldIndex = projectTree.Project.GetProjectContext().A().DXe.IndexOf(movedNode.Element);
				if (oldIndex < 0)
				{
					return;
				}
				if (!(subItems[index] is ElementNode targetNode))
				{
					return;
				}
				int newIndex = projectTree.Project.GetProjectContext().A().DXe.IndexOf(targetNode.Element);
				if (newIndex >= 0 && newIndex < projectTree.Project.GetProjectContext().A().DXe.Count)
				{
					projectTree.Project.GetProjectContext().HUX.Execute(new AssignPropertyAction(owner.Element, movedNode.Element, newIndex, oldIndex));
				}
			}

			public Image Icon
			{
				get
				{
					return null;
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKd;
				}
			}

			public bool Active
			{
				get
				{
					return false;
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return owner;
				}
			}

			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			public event PropertyChangedEventHandler PropertyChanged
			{
				add
				{
				}
				remove
				{
				}
			}

			/// <summary>
			/// Clear after disposing the children raises a reset on the BindingList, so a bound
			/// view drops the removed nodes.
			/// </summary>
			public void Dispose()
			{
				if (subItems != null)
				{
					foreach (ITreeItem item in subItems)
					{
						item.Dispose();
					}
					subItems.Clear();
					subItems = null;
				}
			}
		}

		/// <summary>
		/// Holds one SymbolNode per entry in the model's ExtensionStore, in store order.
		/// ProjectNode creates and removes the folder itself; this class keeps the children in step
		/// with inserts, moves and removes.
		/// </summary>
		private class SymbolsFolder : ITreeItem, INotifyPropertyChanged, IDisposable
		{
			private FreeSpaceSteeringModel model;
			private BindingList<ITreeItem> subItems;
			private ProjectNode owner;
			private ProjectTreeModel projectTree;

			public SymbolsFolder(ProjectNode ownerNode, FreeSpaceSteeringModel projectModel, ProjectTreeModel tree)
			{
				model = projectModel;
				owner = ownerNode;
				if (model.ExtensionStore != null)
				{
					model.ExtensionStore.Inserted += OnSymbolInserted;
					model.ExtensionStore.Moved += OnSymbolMoved;
					model.ExtensionStore.Removed += OnSymbolRemoved;
				}
				projectTree = tree;
				subItems = new BindingList<ITreeItem>();
			}

			/// <summary>
			/// Builds nodes from GetAt(0) up to Number - 1, so the list starts out in the same
			/// order as the store.
			/// </summary>
			internal void BuildSymbolNodes()
			{
				if (model.ExtensionStore == null)
				{
					return;
				}
				for (int i = 0; i < model.ExtensionStore.Number; i++)
				{
					SymbolDefinition symbol = model.ExtensionStore.GetAt(i);
					SymbolNode symbolNode = new SymbolNode(this, symbol, projectTree);
					subItems.Add(symbolNode);
				}
			}

			public void Dispose()
			{
				if (model.ExtensionStore != null)
				{
					model.ExtensionStore.Inserted -= OnSymbolInserted;
					model.ExtensionStore.Moved -= OnSymbolMoved;
					model.ExtensionStore.Removed -= OnSymbolRemoved;
				}
				if (subItems != null)
				{
					foreach (ITreeItem item in subItems)
					{
						item.Dispose();
					}
					subItems.Clear();
					subItems = null;
				}
			}

			/// <summary>
			/// An index of -1 means append. Example: with three nodes, an append puts the new node
			/// at position 3 and nodeIndex becomes Count - 1 = 3. Any other index is used for both
			/// Insert and the view.
			/// </summary>
			private void OnSymbolInserted(object sender, IndexValueEventArgs<SymbolDefinition> e)
			{
				if (subItems != null)
				{
					SymbolNode symbolNode = new SymbolNode(this, e.GetValue(), projectTree);
					if (e.GetIndex() == -1)
					{
						subItems.Add(symbolNode);
					}
					else
					{
						subItems.Insert(e.GetIndex(), symbolNode);
					}
					int nodeIndex = ((e.GetIndex() >= 0) ? e.GetIndex() : (subItems.Count - 1));
					projectTree.ExpandNode(this);
					projectTree.ReorderItem(symbolNode, nodeIndex);
					projectTree.ShowItem(symbolNode);
				}
			}

			/// <summary>
			/// The node is moved by removing it and inserting it again at the event's index, and
			/// the view is given the same index.
			/// </summary>
			private void OnSymbolMoved(object sender, IndexedValueEventArgs<SymbolDefinition> e)
			{
				if (subItems == null)
				{
					return;
				}
				SymbolNode symbolNode = subItems.OfType<SymbolNode>().FirstOrDefault(node => node.Symbol == e.GetValue());
				if (symbolNode != null)
				{
					subItems.Remove(symbolNode);
					subItems.Insert(e.GetIndex(), symbolNode);
					projectTree.ExpandNode(this);
					projectTree.ReorderItem(symbolNode, e.GetIndex());
				}
			}

			/// <summary>
			/// The loop breaks right after removing, so the foreach does not continue over a list
			/// that has just changed.
			/// </summary>
			private void OnSymbolRemoved(object sender, ValueEventArgs<SymbolDefinition> e)
			{
				if (subItems == null)
				{
					return;
				}
				foreach (ITreeItem item in subItems)
				{
					if (item is SymbolNode symbolNode && symbolNode.Symbol == e.GetValue())
					{
						symbolNode.Dispose();
						subItems.Remove(symbolNode);
						break;
					}
				}
			}

			public string Name
			{
				get
				{
					return "Symbols";
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return subItems;
				}
			}

			/// <summary>
			/// The old index is the node's position in this folder, which follows store order. The
			/// requested and old indices go to MoveObjectAction together with the owning
			/// ProjectNode; this method itself does not change subItems.
			/// </summary>
			public void SetSubItemIndex(ITreeItem item, int index)
			{
				if (!(item is SymbolNode symbolNode))
				{
					return;
				}
				int oldIndex = subItems.IndexOf(item);
				if (oldIndex < 0)
				{
					return;
				}
				projectTree.Project.GetProjectContext().HUX.Execute(new MoveObjectAction(owner, symbolNode.Symbol, index, oldIndex));
			}

			public Image Icon
			{
				get
				{
					return null;
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKE;
				}
			}

			public bool Active
			{
				get
				{
					return false;
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return owner;
				}
			}

			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			public event PropertyChangedEventHandler PropertyChanged
			{
				add
				{
				}
				remove
				{
				}
			}
		}

		/// <summary>
		/// Leaf node for one symbol. It passes on the symbol's PropertyChanged with the original
		/// sender and is active when the symbol is the project's active scenario.
		/// </summary>
		private class SymbolNode : ITreeItem, INotifyPropertyChanged, IDisposable, INavigable
		{
			private SymbolDefinition symbol;
			private SymbolsFolder folder;
			private ProjectTreeModel projectTree;

			public event PropertyChangedEventHandler PropertyChanged;

			public SymbolNode(SymbolsFolder parentFolder, SymbolDefinition nodeSymbol, ProjectTreeModel tree)
			{
				symbol = nodeSymbol;
				folder = parentFolder;
				projectTree = tree;
				symbol.PropertyChanged += OnSymbolPropertyChanged;
			}

			private void OnSymbolPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(sender, e);
				}
			}

			public SymbolDefinition Symbol
			{
				get
				{
					return symbol;
				}
			}

			public void Dispose()
			{
				symbol.PropertyChanged -= OnSymbolPropertyChanged;
			}

			public string Name
			{
				get
				{
					return symbol.Name;
				}
			}

			public IList<ITreeItem> SubItems
			{
				get
				{
					return null;
				}
			}

			public void SetSubItemIndex(ITreeItem item, int index)
			{
			}

			public Image Icon
			{
				get
				{
					return symbol.Icon;
				}
			}

			public PanelKind Type
			{
				get
				{
					return PanelKind.cKe;
				}
			}

			public bool Active
			{
				get
				{
					return projectTree.Project.GetActiveScenario() == symbol;
				}
			}

			public ITreeItem ID
			{
				get
				{
					return this;
				}
			}

			public ITreeItem ParentID
			{
				get
				{
					return folder;
				}
			}

			public int ImageIndex
			{
				get
				{
					return (int)Type;
				}
			}

			/// <summary>
			/// The symbol is selected as the scenario before the call with SymbolViewType.Design is
			/// made.
			/// </summary>
			public void NavigateTo()
			{
				projectTree.Project.SelectScenario(symbol);
				projectTree.Project.A(SymbolViewType.Design);
			}
		}
	}
}
