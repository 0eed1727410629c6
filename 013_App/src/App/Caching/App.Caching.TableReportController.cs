/*
 * Drives table reports for the active run by showing the selected report with its data. It turns
 * add, edit, copy, rename, delete, trait edits, reordering and import into undoable command
 * objects passed to the project context's HUX.Execute. Each command works on the run's stored
 * TableData definitions, which pair report bytes with a data source key, through
 * ResourceConstraints() and then re-selects a report on this controller. Model changes, definition
 * changes and Reset events from the shown data list all lead back to ShowReport. Subclasses supply
 * GetData, which receives keys such as "Table." plus a table name.
 */
using System;
using System.IO;
using System.Linq;
using AddInRegistry;
using App.Definitions;
using App.ListViews;
using App.Model;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Support2;
using Commands;
using Parsing;

namespace App.Caching;

internal abstract class TableReportController : ReportBase, ISelectionProvider
{
	/// <summary>
	/// Runner whose events are subscribed in the constructor and which ShowReport and
	/// GetReportDataSource query for definitions.
	/// </summary>
	protected ExperimentRunner reportModel;

	/// <summary>
	/// Data object of the report on display; it is changed only through SetCurrentData, so its
	/// ListChanged subscription stays in step.
	/// </summary>
	private object currentData;

	private bool applyTraits;

	public abstract object GetData(string reportKey);

	public abstract Dorvetec.Subdermal.DorvetecCommand StatusCommand { get; }

	/// <summary>
	/// Subscribes OnModelChanged and OnDefinitionsChanged, so either kind of change re-shows the
	/// selected report.
	/// </summary>
	public TableReportController(ProjectController model, ExperimentRunner reports)
		: base(model)
	{
		reportModel = reports;
		reportModel.AddModelChanged(new EventHandler(OnModelChanged));
		reportModel.ResourceConstraints().A(new EventHandler(OnDefinitionsChanged));
	}

	protected override ExperimentRunner Model => reportModel;

	protected override string SelectedReportImpl
	{
		get
		{
			return reportModel.ResourceConstraints().B();
		}
		set
		{
			reportModel.ResourceConstraints().a(value);
		}
	}

	public override object SummaryData => GetCurrentData();

	/// <summary>
	/// Returns GetData for the definition's source key when ResourceConstraints().a yields a
	/// TableData for reportName, otherwise null.
	/// </summary>
	public override object GetReportDataSource(string reportName)
	{
		TableData currentDef;
		if (reportModel.ResourceConstraints().a(reportName, out currentDef))
		{
			return GetData(currentDef.GetSourceName());
		}
		return null;
	}

	/// <summary>
	/// Clears the current data first, so a null name or one that yields no TableData leaves no data
	/// held and no list subscribed, and the presenter gets a null byte array. When a definition is
	/// found, its bytes go to the presenter before the data is fetched and stored.
	/// </summary>
	protected override void ShowReport(string reportName)
	{
		if (presenter == null)
		{
			return;
		}
		SetCurrentData(null);
		TableData value = default(TableData);
		if (reportName != null && reportModel.ResourceConstraints().a(reportName, out value))
		{
			presenter.ShowReport(value.GetData());
			SetCurrentData(GetData(value.GetSourceName()));
		}
		else
		{
			presenter.ShowReport((byte[])null);
		}
	}

	/// <summary>
	/// Only a Reset re-shows the report; other change types are ignored.
	/// </summary>
	private void OnListChanged(object p0, System.ComponentModel.ListChangedEventArgs p1)
	{
		if (p1.ListChangedType == System.ComponentModel.ListChangedType.Reset)
		{
			ShowSelectedReport();
		}
	}

	private global::Engine.ExportSettings GetSettings()
	{
		return reportContext.GetEngine();
	}

	/// <summary>
	/// Runs only when GetSettings().aS() is true, a run is active and a host window exists. The
	/// prompt's default is built from "MyTableReport" with IsReportNameTaken and is checked by
	/// ValidateNewReportName; a blank answer cancels. The data key is "Table." plus tableName, e.g.
	/// "Table.Orders", and the designer opens with no existing bytes; a null result from it also
	/// cancels.
	/// </summary>
	public void AddTableReport(string tableName)
	{
		if (GetSettings().aS() && reportContext.ActiveRun != null && reportContext.GetHostWindow() != null)
		{
			string text = reportContext.GetHostWindow().PromptForString(LocalizedStrings.AddTableReportTitle(), LocalizedStrings.TableReportNamePrompt(), NameValidator.MakeUniqueName("MyTableReport", IsReportNameTaken), new StringTransform(ValidateNewReportName));
			if (!string.IsNullOrWhiteSpace(text))
			{
				string text2 = "Table." + tableName;
				object data = GetData(text2);
				byte[] reportDefinition = reportContext.GetHostWindow().OpenReportDesigner((byte[])null, text, data);
				if (reportDefinition != null)
				{
					reportContext.GetProjectContext().HUX.Execute(new AddReportCommand(reportContext.ActiveRun, text, new TableData(reportDefinition, text2), this));
				}
			}
		}
	}

	/// <summary>
	/// Reopens the designer on the stored bytes and keeps the stored data key, so only the report
	/// bytes change; a null designer result leaves the report untouched.
	/// </summary>
	public void EditReport()
	{
		if (GetSettings().aS() && reportContext.ActiveRun != null && reportContext.GetHostWindow() != null && GetSelectedReport() != null)
		{
			TableData value = default(TableData);
			if (reportContext.ActiveRun.ResourceConstraints().a(GetSelectedReport(), out value))
			{
				string dataKey = value.GetSourceName();
				object data = GetData(dataKey);
				byte[] reportDefinition = reportContext.GetHostWindow().OpenReportDesigner(value.GetData(), GetSelectedReport(), data);
				if (reportDefinition != null)
				{
					reportContext.GetProjectContext().HUX.Execute(new ReplaceReportCommand(reportContext.ActiveRun, GetSelectedReport(), new TableData(reportDefinition, dataKey), this));
				}
			}
		}
	}

	public void DeleteReport()
	{
		if (GetSettings().aS() && reportContext.ActiveRun != null && reportContext.GetHostWindow() != null && GetSelectedReport() != null)
		{
			reportContext.GetProjectContext().HUX.Execute(new DeleteReportCommand(reportContext.ActiveRun, GetSelectedReport(), this));
		}
	}

	/// <summary>
	/// The prompt starts from the current name and is checked by ValidateRenamedReportName; blank
	/// input cancels.
	/// </summary>
	public void RenameReport()
	{
		if (GetSettings().aS() && reportContext.ActiveRun != null && reportContext.GetHostWindow() != null && GetSelectedReport() != null)
		{
			string text = reportContext.GetHostWindow().PromptForString(LocalizedStrings.kl(), LocalizedStrings.TableReportNamePrompt(), GetSelectedReport(), new StringTransform(ValidateRenamedReportName));
			if (!string.IsNullOrWhiteSpace(text))
			{
				reportContext.GetProjectContext().HUX.Execute(new RenameReportCommand(reportContext.ActiveRun, GetSelectedReport(), text, this));
			}
		}
	}

	/// <summary>
	/// Offers each parameter from GetTraits as a row, pre-checked when the selected report's stored
	/// traits already contain it. For example, parameters [Region, Year] with stored traits [Year]
	/// start with Region unchecked and Year checked; confirming with both checked sends [Region,
	/// Year] to EditTraitsCommand. A report with no parameters only shows a notice.
	/// </summary>
	public void EditTraits()
	{
		if (!GetSettings().aS() || reportContext.ActiveRun == null || reportContext.GetHostWindow() == null || GetSelectedReport() == null)
		{
			return;
		}
		string[] array = GetTraits();
		if (array == null || array.Length == 0)
		{
			reportContext.GetHostWindow().NotifyInformation("Please define one or more parameters on this report.");
			return;
		}
		string[] traits = reportContext.ActiveRun.ResourceConstraints().A(GetSelectedReport());
		// A null trait array stops the edit without any message.
		if (traits == null)
		{
			return;
		}
		System.Collections.Generic.List<ReportParameter> list = Enumerable.ToList(Enumerable.Select(array, (string p0) => new ReportParameter(p0, Enumerable.Contains(traits, p0))));
		if (reportContext.GetHostWindow().PromptWithDataList(list, "Select Traits", "Checked parameters "))
		{
			// Keeps the list's order, so the new traits follow the parameter order from GetTraits,
			// not the order in which they were checked.
			string[] updatedTraitNames = Enumerable.ToArray(Enumerable.Select(Enumerable.Where(list, (ReportParameter p0) => p0.IsTrait), (ReportParameter p0) => p0.ParameterName));
			reportContext.GetProjectContext().HUX.Execute(new EditTraitsCommand(reportContext.ActiveRun, GetSelectedReport(), updatedTraitNames, this));
		}
	}

	private object GetCurrentData()
	{
		return currentData;
	}

	/// <summary>
	/// Moves the ListChanged handler from the old data to the new data; without the removal, a
	/// replaced list would still trigger ShowSelectedReport on Reset.
	/// </summary>
	private void SetCurrentData(object value)
	{
		if (currentData is System.ComponentModel.IBindingList iBindingList)
		{
			iBindingList.ListChanged -= OnListChanged;
		}
		currentData = value;
		if (currentData is System.ComponentModel.IBindingList iBindingList2)
		{
			iBindingList2.ListChanged += OnListChanged;
		}
	}

	/// <summary>
	/// Setting an equal value does nothing, while a real change re-shows the selected report.
	/// </summary>
	public override bool ApplySelectedReportTraits
	{
		get
		{
			return applyTraits;
		}
		set
		{
			if (applyTraits != value)
			{
				applyTraits = value;
				RefreshReport();
			}
		}
	}

	/// <summary>
	/// Gives an empty array when no run is active, otherwise whatever A returns for the selected
	/// name.
	/// </summary>
	public override string[] GetSelectedReportTraits()
	{
		if (reportContext.ActiveRun == null)
		{
			return new string[0];
		}
		return reportContext.ActiveRun.ResourceConstraints().A(GetSelectedReport());
	}

	public void RefreshReport()
	{
		ShowSelectedReport();
	}

	/// <summary>
	/// Needs the same preconditions as the other edits plus a selection; the copy keeps the
	/// original's data key, and a blank name cancels.
	/// </summary>
	public void CopyReport()
	{
		if (!GetSettings().aS() || reportContext.ActiveRun == null || reportContext.GetHostWindow() == null || GetSelectedReport() == null)
		{
			return;
		}
		string text = reportContext.GetHostWindow().PromptForString(LocalizedStrings.DuplicateTableReportTitle(), LocalizedStrings.TableReportNamePrompt(), GetSelectedReport(), new StringTransform(ValidateCopiedReportName));
		if (!string.IsNullOrWhiteSpace(text))
		{
			if (!reportContext.ActiveRun.ResourceConstraints().a(GetSelectedReport(), out var currentDef))
			{
				return;
			}
			// Cloning gives the copy its own byte buffer, so later changes to one definition's
			// bytes cannot alter the other.
			byte[] value = (byte[])currentDef.GetData().Clone();
			TableData def = new TableData(value, currentDef.GetSourceName());
			reportContext.GetProjectContext().HUX.Execute(new CopyReportCommand(reportContext.ActiveRun, GetSelectedReport(), text, def, this));
		}
	}

	/// <summary>
	/// Takes one name per line split on Environment.NewLine, trims each name and drops blank lines.
	/// The new order is accepted only when every existing name appears and the counts match. With
	/// reports A and B, the lines " B ", "" and "A" become [B, A] and are accepted, while [A] or
	/// [A, B, C] returns false and runs no command.
	/// </summary>
	public bool ReorderReports(string reportNames)
	{
		string[] separator = new string[1] { Environment.NewLine };
		System.Collections.Generic.List<string> toImport = Enumerable.ToList(Enumerable.Where(Enumerable.Select(reportNames.Split(separator, StringSplitOptions.RemoveEmptyEntries), (string p0) => p0.Trim()), (string p0) => !string.IsNullOrEmpty(p0)));
		System.Collections.Generic.IEnumerable<string> source = Model.ResourceConstraints().a();
		bool flag = Enumerable.All(source, toImport.Contains) && Enumerable.Count(source) == toImport.Count;
		if (flag)
		{
			reportContext.GetProjectContext().HUX.Execute(new ReorderReportsCommand(reportContext.ActiveRun, Enumerable.ToList(source), toImport));
		}
		return flag;
	}

	/// <summary>
	/// The suggested file name keeps only letters, digits, underscores and spaces, so "Q1/Q2 Sales"
	/// becomes "Q1Q2 Sales.repx". A cancelled dialog or a null stream writes nothing; otherwise the
	/// stored bytes are written as they are.
	/// </summary>
	public void ExportReport()
	{
		if (GetSelectedReport() == null || !GetSettings().aS() || reportContext.GetHostWindow() == null)
		{
			return;
		}
		TableData value = default(TableData);
		if (reportModel.ResourceConstraints().a(GetSelectedReport(), out value))
		{
			string saveFileName = reportContext.GetHostWindow().GetSaveFileName(FileDialogMode.Option11, new string(Enumerable.ToArray(Enumerable.Where(GetSelectedReport(), (char p0) => char.IsLetterOrDigit(p0) || p0 == '_' || p0 == ' '))) + ".repx", FileFilterKind.Option0);
			if (saveFileName == null)
			{
				return;
			}
			using Stream stream = reportContext.GetHostWindow().CreateWriteStream(saveFileName);
			if (stream != null)
			{
				stream.Write(value.GetData(), 0, value.GetData().Length);
			}
		}
	}

	/// <summary>
	/// Reads the whole file into a buffer sized from stream.Length before asking for a name, with a
	/// default built from the file name without its extension. The bytes get the data key "Table."
	/// plus key, and a blank name discards them.
	/// </summary>
	public void ImportReport(string key)
	{
		if (!GetSettings().aS() || reportContext.ActiveRun == null || reportContext.GetHostWindow() == null)
		{
			return;
		}
		string text = reportContext.GetHostWindow().GetOpenFileName(FileDialogMode.Option11, FileFilterKind.Option0);
		if (text == null)
		{
			return;
		}
		using Stream stream = reportContext.GetHostWindow().CreateReadStream(text);
		if (stream == null)
		{
			return;
		}
		byte[] buffer = new byte[stream.Length];
		App.OwnerGantt.StreamExtensions.ReadAll(stream, buffer);
		string fileName = Path.GetFileNameWithoutExtension(text);
		string text2 = reportContext.GetHostWindow().PromptForString(LocalizedStrings.ImportTableReportTitle(), LocalizedStrings.TableReportNamePrompt(), NameValidator.MakeUniqueName(fileName, IsImportNameTaken), new StringTransform(ValidateImportedReportName));
		if (!string.IsNullOrWhiteSpace(text2))
		{
			reportContext.GetProjectContext().HUX.Execute(new AddReportCommand(reportContext.ActiveRun, text2, new TableData(buffer, "Table." + key), this));
		}
	}

	private void ShowSelectedReport()
	{
		ShowReport(GetSelectedReport());
	}

	private void OnModelChanged(object sender, System.EventArgs e)
	{
		ShowSelectedReport();
	}

	private void OnDefinitionsChanged(object sender, System.EventArgs e)
	{
		ShowSelectedReport();
	}

	/// <summary>
	/// Offers no selectable objects: SelectedObjects and SelectionContext are null, and OwnsObject
	/// and SelectObject always return false.
	/// </summary>
	public System.Collections.Generic.IEnumerable<object> SelectedObjects => null;

	public PropertyGridContext SelectionContext => null;

	public string Description => LocalizedStrings.TableReportViewDescription();

	public bool OwnsObject(object obj)
	{
		return false;
	}

	public bool SelectObject(object obj, string subItemName)
	{
		return false;
	}

	/// <summary>
	/// True when the name equals an entry from the active run's ResourceConstraints().a(), which
	/// requires an active run; IsImportNameTaken applies the same test.
	/// </summary>
	private bool IsReportNameTaken(string p0)
	{
		return Enumerable.Contains(reportContext.ActiveRun.ResourceConstraints().a(), p0);
	}

	/// <summary>
	/// Returns null to accept a name not yet in use and the localized duplicate-name message
	/// otherwise; the rename, copy and import validators apply the same rule.
	/// </summary>
	private string ValidateNewReportName(string p0)
	{
		if (!Enumerable.Contains(reportContext.ActiveRun.ResourceConstraints().a(), p0))
		{
			return null;
		}
		return LocalizedStrings.DuplicateTableReportNameError();
	}

	private string ValidateRenamedReportName(string p0)
	{
		if (!Enumerable.Contains(reportContext.ActiveRun.ResourceConstraints().a(), p0))
		{
			return null;
		}
		return LocalizedStrings.DuplicateTableReportNameError();
	}

	private string ValidateCopiedReportName(string p0)
	{
		if (!Enumerable.Contains(reportContext.ActiveRun.ResourceConstraints().a(), p0))
		{
			return null;
		}
		return LocalizedStrings.DuplicateTableReportNameError();
	}

	private bool IsImportNameTaken(string p0)
	{
		return Enumerable.Contains(reportContext.ActiveRun.ResourceConstraints().a(), p0);
	}

	private string ValidateImportedReportName(string p0)
	{
		if (!Enumerable.Contains(reportContext.ActiveRun.ResourceConstraints().a(), p0))
		{
			return null;
		}
		return LocalizedStrings.DuplicateTableReportNameError();
	}

	/// <summary>
	/// Remembers the selection at construction, so Undo returns to the report selected before the
	/// add, not to whatever is selected at undo time.
	/// </summary>
	private sealed class AddReportCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private string name;

		private TableData definition;

		private TableReportController view;

		private string previousReport;

		public AddReportCommand(ExperimentRunner reports, string name, TableData def, TableReportController view)
		{
			model = reports;
			this.name = name;
			definition = def;
			this.view = view;
			previousReport = this.view.GetSelectedReport();
		}

		public void Do()
		{
			model.ResourceConstraints().A(name, definition, out var _);
			view.SelectReport(name);
		}

		public void Undo()
		{
			model.ResourceConstraints().A(name, out var _);
			view.SelectReport(previousReport);
		}

		public override string ToString()
		{
			return string.Format(LocalizedStrings.AddTableReport(), name);
		}
	}

	/// <summary>
	/// Do keeps the definition returned by A as previousDefinition. Undo puts it back and catches
	/// the newer one in definition, so a redo after an undo reapplies the edited bytes. Both steps
	/// re-select the current name.
	/// </summary>
	private sealed class ReplaceReportCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private string name;

		private TableData definition;

		private TableData previousDefinition;

		private TableReportController view;

		public ReplaceReportCommand(ExperimentRunner reports, string name, TableData def, TableReportController view)
		{
			model = reports;
			this.name = name;
			definition = def;
			this.view = view;
		}

		public void Do()
		{
			model.ResourceConstraints().A(name, definition, out previousDefinition);
			view.SelectReport(view.GetSelectedReport());
		}

		public void Undo()
		{
			model.ResourceConstraints().A(name, previousDefinition, out definition);
			view.SelectReport(view.GetSelectedReport());
		}

		public override string ToString()
		{
			return string.Format(LocalizedStrings.EditTableReport(), name);
		}
	}

	/// <summary>
	/// The definition returned by A in Do is kept for Undo, which stores it again under the same
	/// name and selects it. After Do, the selection moves to the alphabetically first remaining
	/// name, or to null when none remain.
	/// </summary>
	private sealed class DeleteReportCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private string name;

		private TableData definition;

		private TableReportController view;

		public DeleteReportCommand(ExperimentRunner reports, string name, TableReportController view)
		{
			model = reports;
			this.name = name;
			this.view = view;
		}

		public void Do()
		{
			model.ResourceConstraints().A(name, out definition);
			view.SelectReport(Enumerable.FirstOrDefault(Enumerable.OrderBy(model.ResourceConstraints().a(), (string p0) => p0)));
		}

		public void Undo()
		{
			model.ResourceConstraints().A(name, definition, out var _);
			view.SelectReport(name);
		}

		public override string ToString()
		{
			return string.Format(LocalizedStrings.RemoveDashboard(), name);
		}
	}

	/// <summary>
	/// Do passes the definition obtained for oldName to A under newName and selects newName; Undo
	/// runs the same steps in reverse.
	/// </summary>
	private sealed class RenameReportCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private string oldName;

		private string newName;

		private TableReportController view;

		public RenameReportCommand(ExperimentRunner reports, string oldName, string newName, TableReportController view)
		{
			model = reports;
			this.oldName = oldName;
			this.newName = newName;
			this.view = view;
		}

		public void Do()
		{
			model.ResourceConstraints().A(oldName, out var definition);
			model.ResourceConstraints().A(newName, definition, out var _);
			view.SelectReport(newName);
		}

		public void Undo()
		{
			model.ResourceConstraints().A(newName, out var definition);
			model.ResourceConstraints().A(oldName, definition, out var _);
			view.SelectReport(oldName);
		}

		public override string ToString()
		{
			return string.Format(LocalizedStrings.ActionRenameTableReport(), oldName, newName);
		}
	}

	/// <summary>
	/// The old traits are read when the command is built, so Undo restores the traits as they were
	/// at that moment. Do and Undo both re-select the current name and then refresh.
	/// </summary>
	private sealed class EditTraitsCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private string definitionName;

		private string[] newTraits;

		private string[] oldTraits;

		private TableReportController view;

		public EditTraitsCommand(ExperimentRunner reports, string definitionName, string[] updatedTraitNames, TableReportController view)
		{
			model = reports;
			this.definitionName = definitionName;
			newTraits = updatedTraitNames;
			oldTraits = model.ResourceConstraints().A(this.definitionName);
			this.view = view;
		}

		public void Do()
		{
			model.ResourceConstraints().A(definitionName, newTraits);
			view.SelectReport(view.GetSelectedReport());
			view.RefreshReport();
		}

		public void Undo()
		{
			model.ResourceConstraints().A(definitionName, oldTraits);
			view.SelectReport(view.GetSelectedReport());
			view.RefreshReport();
		}

		public override string ToString()
		{
			return string.Format("Edit Traits for Table Report {0}", definitionName);
		}
	}

	/// <summary>
	/// One dialog row: ParameterName is fixed after construction, while IsTrait is the value the
	/// user edits. The Display attributes carry the captions and description.
	/// </summary>
	private sealed class ReportParameter
	{
		private string parameterName = "";

		private bool isTrait;

		[System.ComponentModel.DataAnnotations.Display(Name = "Parameter Name")]
		public string ParameterName
		{
			get
			{
				return parameterName;
			}
			private set
			{
				parameterName = value;
			}
		}

		[System.ComponentModel.DataAnnotations.Display(Name = "Is Trait", Description = "Selected parameters will be set from traits in the portal.")]
		public bool IsTrait
		{
			get
			{
				return isTrait;
			}
			set
			{
				isTrait = value;
			}
		}

		public ReportParameter(string reportName, bool trait)
		{
			ParameterName = reportName;
			IsTrait = trait;
		}
	}

	/// <summary>
	/// Do keeps the definition returned by A as replacedDefinition; Undo calls A with newName and
	/// then re-selects the source report.
	/// </summary>
	private sealed class CopyReportCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private string name;

		private string newName;

		private TableData definition;

		private TableData replacedDefinition;

		private TableReportController view;

		public CopyReportCommand(ExperimentRunner reports, string name, string newName, TableData def, TableReportController view)
		{
			model = reports;
			this.name = name;
			this.newName = newName;
			definition = def;
			this.view = view;
		}

		public void Do()
		{
			model.ResourceConstraints().A(newName, definition, out replacedDefinition);
			view.SelectReport(newName);
		}

		public void Undo()
		{
			model.ResourceConstraints().A(newName, out var _);
			view.SelectReport(name);
		}

		public override string ToString()
		{
			return string.Format(LocalizedStrings.DuplicateTableReport(), name, newName);
		}
	}

	/// <summary>
	/// Holds both complete name orders, so Do and Undo each pass a whole list to a.
	/// </summary>
	private sealed class ReorderReportsCommand : IUndoableAction
	{
		private ExperimentRunner model;

		private System.Collections.Generic.List<string> oldOrder;

		private System.Collections.Generic.List<string> newOrder;

		public ReorderReportsCommand(ExperimentRunner reports, System.Collections.Generic.List<string> oldTableNames, System.Collections.Generic.List<string> newTableNames)
		{
			model = reports;
			oldOrder = oldTableNames;
			newOrder = newTableNames;
		}

		public void Do()
		{
			model.ResourceConstraints().a(newOrder);
		}

		public void Undo()
		{
			model.ResourceConstraints().a(oldOrder);
		}

		public override string ToString()
		{
			return string.Format(LocalizedStrings.ArrangeTableReportsList());
		}
	}
}
