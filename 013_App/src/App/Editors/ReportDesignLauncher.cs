using System;
using System.IO;
using System.Windows.Forms;
using App.ResourceLocations;
using App.Views;
using Commands;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraReports.Configuration;
using DevExpress.XtraReports.Design;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Services;
using Resources;
using Parameter = DevExpress.XtraReports.Parameters.Parameter;

namespace App.Editors
{
	class ReportDesignLauncher
	{
		#region Designer source enum
		private enum ReportSource
		{
			FromFile,
			FromBytes,
		}
		#endregion

		private DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx form;

		object data;
		byte[] report;
		Byte[] savedReport;
		ReportSource mode;

		// Fields are used to reset the report storage
		System.Reflection.FieldInfo privateStaticField;
		bool privateStaticFieldInitialized;
		/// <summary>
		/// Clears a static non-public field found by reflection on a DevExpress reports type,
		/// presumably so a new root directory takes effect. The lookup runs once per launcher
		/// instance; if no matching field is found, the method does nothing.
		/// </summary>
		void ResetReportStorage()
		{
			if (!privateStaticFieldInitialized)
			{
				privateStaticFieldInitialized = true;
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly.FullName.Contains(@"DevExpress.XtraReports"))
					{
						// See if tool specifies the property we need to refresh
						try
						{
							// GetTypes can throw TypeLoadException for an assembly that cannot be
							// fully loaded; that assembly is skipped and the search goes on.
							foreach (Type t in assembly.GetTypes())
							{
								// Only static classes are examined, since C# emits them as
								// abstract and sealed.
								if (t.IsAbstract && t.IsSealed)
								{
									if (t.Name == "ReportStorageServiceInteractive") // Name is likely to change in different versions, etc.
										privateStaticField = t.GetField("tool", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
								}
							}
						}
						catch (TypeLoadException)
						{
							// No problem
						}
					}
				}
			}

			if (privateStaticField != null)
				privateStaticField.SetValue(null, null);
		}

		public void ShowDesignerForFile(IWin32Window owner, object dataValue, string filePath)
		{
			data = dataValue;
			report = null;
			savedReport = null;
			mode = ReportSource.FromFile;
			using (UpdateLock.UpdateScope suspend = ReportStorage.GetOptions().GetEngine())
			{
				// Create a report designer form
				DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx xrd = form = new DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx();
				// Any failure while preparing the folder is swallowed, so the designer still opens
				// with whatever storage root was set before.
				try
				{
					try
					{
						// Example: with filePath "Sub", the root becomes MyDocuments, then
						// DefaultReportFolder, then "Sub". With an empty or whitespace filePath,
						// it stays at the default folder.
						string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ReportSettings.DefaultReportFolder);
						if (!Directory.Exists(path))
							Directory.CreateDirectory(path);

						// Attempt to verify access to the base document directory
						if (!String.IsNullOrWhiteSpace(filePath))
							path = Path.Combine(path, filePath);

						// Verify the directory
						if (!Directory.Exists(path))
							Directory.CreateDirectory(path);

						// The storage is reset before RootDirectory changes, so the new folder is
						// the one used.
						ResetReportStorage();
						Settings.Default.StorageOptions.RootDirectory = path;
					}
					catch
					{
					}
					// Make whatever changes are needed to the design form.
					// Subscribe to the events.
					xrd.ReportStateChanged += new DevExpress.XtraReports.UserDesigner.ReportStateEventHandler(XRDesignForm_ReportStateChanged);
					xrd.FormClosed += new FormClosedEventHandler(XRDesignForm_FormClosed);
					xrd.Shown += new EventHandler(XRDesignForm_Shown);

					// Show the report designer dialog box.
					xrd.ShowDialog(owner);
					// Clearing form after the modal dialog returns keeps later event callbacks
					// from touching a disposed form.
					form = null;
				}
				finally
				{
					if (xrd != null) xrd.Dispose();
				}
			}
		}
		//
		// Summary:
		//     Shows the embedded report designer dialog for the report specified by the
		//     report XML that is contained in the byte array, and returns the report XML
		//     as a byte array after report changes.
		//
		// Parameters:
		//   dataValue:
		//     The data to be used to create the preview (or null).
		//
		//   reportValue:
		//     The layout of the report which should be edited.
		//
		// Returns:
		//     The byte array contains report XML representation after report changes in the
		//     dialog box.
		public byte[] DesignReportBytes(IWin32Window owner, object dataValue, byte[] reportValue)
		{
			data = dataValue;
			report = reportValue;
			savedReport = null;
			mode = ReportSource.FromBytes;
			// Create a report designer form
			DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx xrd = form = new DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx();
			try
			{
				// Make whatever changes are needed to the design form.
				// Subscribe to the events.
				xrd.ReportStateChanged += new DevExpress.XtraReports.UserDesigner.ReportStateEventHandler(XRDesignForm_ReportStateChanged);
				xrd.FormClosed += new FormClosedEventHandler(XRDesignForm_FormClosed);
				xrd.Shown += new EventHandler(XRDesignForm_Shown);

				// Show the report designer dialog box.
				xrd.ShowDialog(owner);
				form = null;
			}
			finally
			{
				if (xrd != null) xrd.Dispose();
			}
			// Null when the user never saved, or declined to save on closing.
			return savedReport;
		}

		void XRDesignForm_Shown(object sender, EventArgs e)
		{
			if (report != null)
			{
				using (CodeDomReportConverter layout = new CodeDomReportConverter())
				{
					Byte[] reportBytes = report;
					// The bytes are first read as UTF-8 and converted from the CodeDom layout
					// format. If the array is empty or conversion fails, the raw bytes are opened
					// as the layout instead.
					if (reportBytes.Length > 0)
					{
						string data = System.Text.Encoding.UTF8.GetString(reportBytes);
						if (layout.ConvertToXml(data))
						{
							form.DesignPanel.OpenReport(layout.OpenXmlStream());
							return;
						}
					}
					form.DesignPanel.OpenReport(new MemoryStream(reportBytes));
				}
			}
			else
				form.DesignPanel.ExecCommand(DevExpress.XtraReports.UserDesigner.ReportCommand.NewReport);
		}

		void XRDesignForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			form = null;
		}

		private void SetParameter(XtraReport report, string name, object value)
		{
			Parameter parameter = report.Parameters[name];
			// A missing parameter is created; only string and DateTime values get an explicit
			// Type. An existing parameter keeps its type and only gets the new value.
			if (parameter == null)
			{
				parameter = new Parameter
				{ Name = name };
				if (value is string)
					parameter.Type = typeof(string);
				else if (value is DateTime)
					parameter.Type = typeof(DateTime);
				report.Parameters.Add(parameter);
			}
			parameter.Value = value;
		}

		void XRDesignForm_ReportStateChanged(object sender, ReportStateEventArgs e)
		{
			if (form.DesignPanel.Report == null)
				return;
			// A DesignerLoaded handler is added on every state change, so it can be attached to
			// the same report more than once.
			form.DesignPanel.Report.DesignerLoaded += new DesignerLoadedEventHandler(XRDesignForm_DesignerLoaded);
			if (e.ReportState == ReportState.Opening)
			{
				// Add the target data
				form.DesignPanel.Report.DataSource = data;

				// Initialize initial parameters
				SetParameter(form.DesignPanel.Report, ParameterNames.Name,
					@"MyDravoTra"
				);
				SetParameter(form.DesignPanel.Report, ParameterNames.ModelName,
					@"MyDorvetecModel"
				);
				SetParameter(form.DesignPanel.Report, ParameterNames.Author,
					@"TheAuthor"
				);
				SetParameter(form.DesignPanel.Report, ParameterNames.DateCreated,
					new DateTime(2008, 1, 1, 13, 30, 0)
				);

				// The sample values are filled in, so the preview does not prompt for parameters.
				form.DesignPanel.Report.RequestParameters = false;
			}
		}

		void XRDesignForm_DesignerLoaded(object sender, DesignerLoadedEventArgs e)
		{
			// Activate the field list window
			if (form.DesignRibbonController != null && form.DesignRibbonController.XRDesignDockManager != null)
			{
				DesignDockPanel fieldList = form.DesignRibbonController.XRDesignDockManager[DesignDockPanelType.FieldList];
				if (fieldList.ParentPanel != null)
					fieldList.ParentPanel.ActiveChild = fieldList;
			}
			// use your own handler to override the Save command
			if (mode == ReportSource.FromBytes)
			{
				((XRDesignFormExBase)form).DesignPanel.AddCommandHandler(new DesignPanelCommandHandler(((XRDesignFormExBase)form).DesignPanel, this));
				form.DesignPanel.SetCommandVisibility(ReportCommand.Exit, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.NewReport, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.NewReportWizard, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.NewRemoteReport, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.OpenFile, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.OpenRemoteReport, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.UploadNewRemoteReport, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.SaveFileAs, CommandVisibility.None);
				form.DesignPanel.SetCommandVisibility(ReportCommand.SaveAll, CommandVisibility.None);
			}


			// Disable the syntax highlighting in the script editor
			ScriptControl scriptControl = e.DesignerHost.GetService(typeof(ScriptControl)) as ScriptControl;
			if (scriptControl != null)
			{
				// The private syntaxEditor field is read by reflection; when it is absent or not a
				// SyntaxEditor, highlighting stays on.
				SyntaxEditor scriptEditor = typeof(ScriptControl).GetField("syntaxEditor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(scriptControl) as SyntaxEditor;
				if (scriptEditor != null)
				{
					scriptEditor.RemoveService(typeof(ISyntaxHighlightService));
				}
			}


		}

		public static void ApplyOptions(ProjectController controller)
		{
			// Sets the storage provider for all designers, not just one launcher.
			ReportStorage.SetProvider(controller);
		}

		private class DesignPanelCommandHandler : ICommandHandler
		{
			private readonly XRDesignPanel designPanel;
			private readonly ReportDesignLauncher designer;
			public DesignPanelCommandHandler(XRDesignPanel xrDesignPanel, ReportDesignLauncher designer)
			{
				designPanel = xrDesignPanel;
				this.designer = designer;
			}

			public void HandleCommand(ReportCommand command, object[] args)
			{
				// When Closing arrives with unsaved changes and the user answers No, the dialog
				// closes without saving and savedReport stays null. Otherwise the layout is saved,
				// including on Closing with no changes.
				if (designPanel.ReportState == ReportState.Changed && command == ReportCommand.Closing)
				{
					DialogResult result = XtraMessageBox.Show(
					MessageTexts.CloseSaveReportText,
					MessageTexts.CloseSaveReportCaption,
					MessageBoxButtons.YesNo);
					if (result == DialogResult.No)
						return;
				}
				SaveReport();
			}

			public bool CanHandleCommand(ReportCommand command, ref bool useNextHandler)
			{
				// Only SaveFile, SaveFileAs and Closing are taken here; every other command passes
				// to the next handler. SaveFile is the one among them that stays visible, so it
				// becomes the in-memory save.
				useNextHandler = command != ReportCommand.SaveFile && command != ReportCommand.SaveFileAs &&
					command != ReportCommand.Closing;
				return !useNextHandler;
			}

			private void SaveReport()
			{
				if (designPanel.Report == null)
					return;
				MemoryStream ms = new MemoryStream();

				// The layout goes to a memory stream rather than a file, and the caller receives
				// it as the return value of DesignReportBytes.
				designPanel.Report.SaveLayoutToXml(ms);
				designer.savedReport = ms.ToArray();

				// set the report state to Saved, so no message would
				// be displayed when the preview form is closing
				designPanel.ReportState = DevExpress.XtraReports.UserDesigner.ReportState.Saved;
			}
		}
	}

	/// <summary>
	/// The report designers' link to the session: the controller set once at start-up
	/// (ReportDesignLauncher.ApplyOptions), whose updates a designer holds back while it is open.
	/// </summary>
	internal sealed class ReportStorage
	{
		private static readonly ReportStorage options = new ReportStorage();
		private ProjectController provider;

		public static void SetProvider(ProjectController controller) => options.provider = controller;

		public static ReportStorage GetOptions() => options;

		/// <summary>Holds the controller's batch-update lock for the life of the returned scope.</summary>
		public UpdateLock.UpdateScope GetEngine() => (UpdateLock.UpdateScope)provider.BeginBatchUpdate();
	}
}
