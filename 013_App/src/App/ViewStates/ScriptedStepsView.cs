/*
 * Lists the active model's scripted steps as a selectable view, keeps a lazily built property view
 * for the selected step, and opens the model's scripts folder in an external IDE or the file
 * explorer. Selecting an item clears the cached property view and raises the selection event.
 * SelectObject maps a property back to its owning step, then selects that property inside the
 * rebuilt view. Adding and removing steps run as commands through the project's action history,
 * and disposal unsubscribes from the runner and ends a still-running IDE process.
 */
using Dorvetec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using App.Commands;
using App.Edits;
using App.EditHelpers;
using App.Inventory;
using App.ListViews;
using App.Model;
using App.ResourceLogs;
using App.Tables;
using PropertyGrid;
using Commands;
using Editing;
using App.Support2;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.ViewStates
{
	class ScriptedStepsView : ListViewBase<IItemDescriptor>
	{
		private readonly ExperimentRunner visualizationModule;

		/// <summary>
		/// Wraps only the active model's steps list; OwnsObject and SelectObject search these
		/// entries for a property's owning step.
		/// </summary>
		public readonly BindingList<IItemDescriptor> itemList;
		private Process ideProcess;
		private bool launchingIde;
		/// <summary>
		/// Cached per selection: StepInstanceView fills it, and SelectItem clears it when the
		/// selected item changes.
		/// </summary>
		private PropertySource stepInstanceView;
		private EventHandler selectionChanged;

		protected override IBindingList ListViewItemsCore
		{
			get { return itemList; }
		}

		public override List<string> AdditionalFieldNames
		{
			get
			{
				// A fresh list is built on every read.
				return new List<string>()
				{
					"Description",
					"Summary",
				};
			}
		}

		public bool IsLaunchingIde()
		{
			return launchingIde;
		}

		public void SetLaunchingIde(bool value)
		{
			launchingIde = value;
		}

		public ScriptedStepsView(ProjectController document, ExperimentRunner visualizationModule)
			: base(document)
		{
			this.visualizationModule = visualizationModule;

			itemList = new DescriptorBindingList(document, (PropertyGridContext)this.visualizationModule.GetActiveModel(), new IBindingList[] { this.visualizationModule.GetActiveModel().GetSteps() });

			this.visualizationModule.AddReplacementRequested(new EventHandler<ExperimentRunner.IntValueEventArgs>(OnPythonScriptFilesEdited));
		}

		private void OnPythonScriptFilesEdited(object sender, ExperimentRunner.IntValueEventArgs e)
		{
			GetProjectController().GetHostWindow()?.NotifyInformation(string.Format(LocalizedStrings.ScriptsUpdatedMessage(), e.Value), false);
		}

		protected override void Dispose(bool disposing)
		{
			// A newly created delegate still removes the handler added in the constructor, because
			// delegate equality compares target and method.
			visualizationModule.RemoveReplacementRequested(new EventHandler<ExperimentRunner.IntValueEventArgs>(OnPythonScriptFilesEdited));

			try
			{
				// HasExited == false holds only for an existing process that is still running; a
				// null process yields null and is skipped.
				if (ideProcess?.HasExited == false)
				{
					ideProcess.Kill();
				}

				ideProcess = null;
			}
			catch
			{
				// perhaps was closed by user
			}

			base.Dispose(disposing);
		}

		internal void OpenInIde()
		{
			var shouldCreateIDEProcess = false;
			try
			{
				// Set when an IDE started earlier is still running, and then no second one is
				// launched; if reading HasExited throws, the flag stays false and a fresh launch
				// goes ahead.
				if (ideProcess?.HasExited == false)
				{
					shouldCreateIDEProcess = true;
				}
			}
			catch
			{ }

			if (shouldCreateIDEProcess)
			{
				return;
			}

			if (GetProjectController().GetApplication() == null)
			{
				return;
			}

			ideProcess = null;
			var directory = visualizationModule.GetActiveModel().GetScriptsFolderPath();
			var storage = GetProjectController().GetApplication().AppSettingsStorage;
			// When no IDE path is saved, the user is asked to pick an executable; a cancelled or
			// empty choice leaves the setting empty, so the existence check below reports it and
			// returns.
			if (string.IsNullOrEmpty(storage.PythonIDEPath))
			{
				// First time it's never been set before
				GetProjectController().GetApplication().NotifyInformation("No IDE for editing scripts has been set. Please select one now", false);

				var path = GetProjectController().GetApplication().GetFileName(System.Environment.GetEnvironmentVariable("ProgramFiles"), "Executables (*.exe)|*.*");
				if (path != null && path != "")
				{
					storage.PythonIDEPath = path;
				}
			}

			if (!GetProjectController().GetApplication().FileExists(storage.PythonIDEPath ?? String.Empty))
			{
				// this can happen after a user switches workstations
				GetProjectController().GetApplication().NotifyInformation(
					"IDE executable not found: " + storage.PythonIDEPath + ".\nPlease confirm your settings are correct.", false);
				return;
			}

			visualizationModule.GetActiveModel().GetScriptEnvironment();
			// The arguments are the configured IDE arguments followed by the quoted folder; for
			// example, arguments -n and folder scripts give -n "scripts".
			ideProcess = GetProjectController().GetApplication().CreateProcess(storage.PythonIDEPath, $"{storage.PythonIDEArgs} \"{directory}\"");
		}

		internal void OpenFolder()
		{
			visualizationModule.GetActiveModel().GetScriptEnvironment();

			GetProjectController().GetApplication()?.CreateProcess("explorer.exe", visualizationModule.GetActiveModel().GetScriptsFolderPath());
		}

		protected override PropertyGridContext ObjectSelectionContext
		{
			get { return visualizationModule.GetActiveModel(); }
		}

		public override bool CanRenameItem(IItemDescriptor itemDescriptor)
		{
			var recipeElement = itemDescriptor.Item as IOwnershipCheck;
			// Renaming is allowed only for items that implement IOwnershipCheck and are owned by
			// the active model.
			return (recipeElement != null) && recipeElement.IsOwnedBy(this.ObjectSelectionContext);
		}

		public PropertySource StepInstanceView
		{
			// Not thread safe
			get
			{
				// While the selection is not a ScriptedStep, this stays null and is retried on
				// every read.
				if (stepInstanceView == null)
				{
					if (GetCurrentlySelectedItemDescriptor() is ScriptedStep stepScript)
					{
						stepInstanceView = new PropertySource(GetProjectController(), stepScript.GetRunProperties(), stepScript);
					}
				}
				return stepInstanceView;
			}
		}

		public void AddSelectionChanged(EventHandler value)
		{
			selectionChanged += value;
		}

		public void RemoveSelectionChanged(EventHandler value)
		{
			selectionChanged -= value;
		}

		public string ParseProblem
		{
			// not thread safe
			get
			{
				if (GetCurrentlySelectedItemDescriptor() is ScriptedStep step)
				{
					return step.ExecuteScriptParseProblem;
				}

				return null;
			}
		}

		public override void SelectItem(IItemDescriptor itemDescriptor)
		{
			// Worked out before the base call changes the selection, so the cache is dropped and
			// the event raised only on a real change.
			var isSelectionChanging = (itemDescriptor?.Item != GetCurrentlySelectedItemDescriptor());

			base.SelectItem(itemDescriptor);

			if (isSelectionChanging)
			{
				stepInstanceView = null;

				selectionChanged?.Invoke(this, System.EventArgs.Empty);
			}
		}

		public override string Description => "Allows you to define custom steps in Python";

		public override bool OwnsObject(object o)
		{
			// Without a view state, nothing is claimed as owned.
			if (base.GetViewState() == null)
			{
				return false;
			}

			var property = o as PropertyDefinition;
			if (property != null)
			{
				foreach (var descriptor in itemList)
				{
					var step = descriptor.Item as ScriptedStep;

					// A property belongs here when it is one of the run properties of any listed
					// step.
					if ((step != null) && step.GetRunProperties().Contains(property))
					{
						return true;
					}
				}
			}

			return base.OwnsObject(o);
		}

		public override bool SelectObject(object o, string propertyName)
		{
			var property = o as PropertyDefinition;
			if (property != null)
			{
				foreach (var descriptor in itemList)
				{
					var step = descriptor.Item as ScriptedStep;
					if ((step != null) && step.GetRunProperties().Contains(property))
					{
						base.SelectObject(step, null);
						// When this changes the selection, the cached property view is cleared, so
						// the StepInstanceView reads below build one for this step.
						SelectItem(step);

						// Check if this is the selected item (and scroll to it, if so)
						if (StepInstanceView != null)
						{
							foreach (var listItem in StepInstanceView.ListViewItems)
							{
								var entry = listItem as DescriptorBindingList.Entry;
								if ((entry != null) && (entry.Item == property))
								{
									StepInstanceView.SelectItem(entry);
								}
							}
						}

						// All done
						return true;
					}
				}
			}

			return base.SelectObject(o, propertyName);
		}

		protected override string XmlViewStateElementName
		{
			get { return "ScriptedSteps"; }
		}

		public void AddStep()
		{
			var step = visualizationModule.GetActiveModel().GetSteps().AddNew();

			step.ResetContent();

			// The step is added to the list and reset before the add command runs through the
			// action history.
			GetProjectController().GetProjectContext().ActionHistory.Execute(new ScriptStepAddCommand(visualizationModule.GetActiveModel(), step), null, null);
		}

		// The remove scripted step command calls this under a short name.
		public void Q() => RemoveStep();

		public void RemoveStep()
		{
			var step = GetCurrentlySelectedItemDescriptor()?.Item as ScriptedStep;
			if (step != null)
			{
				// Cannot remove a step if there are instances of it in the process model
				if (step.GetInstances().Count(instance => ((StepBase)(object)instance).HasInputs()) > 0)
				{
					GetProjectController().GetHostWindow().NotifyError("There are connected instances of this step. Please remove them first before removing the step definition.", false);
					return;
				}
				else if (step.IsOwnedBy(this.SelectionContext))
				{
					// Reached only for a step owned by the selection context; any other step is
					// left in place without a message.
					GetProjectController().GetProjectContext().ActionHistory.Execute(new RemoveScriptedStepCommand(visualizationModule.GetActiveModel(), step));
				}
			}
		}
	}
}
