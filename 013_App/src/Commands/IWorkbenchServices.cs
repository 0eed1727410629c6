/*
 * Host services for the application's commands. It covers file dialogs and file-system access,
 * documentation and links, message boxes and notifications, and prompts for typed values. It also
 * provides a resource loader for each library kind, process and timer helpers, and dashboard and
 * report designers. The view factory, view manager, geographic tools, clipboard, log and settings
 * store are reached from here as properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using App.ListViews;
using App.Memory;
using App.ResourceLogs;
using Presentation;
using Resources;
using AgentPopulations;
using Libraries;
using IResourceFile = Publishing.IResourceFile;
using AnimationTarget = App.ListViews.AnimationTarget;

namespace Commands
{
	internal interface IWorkbenchServices
	{
		bool HeadMountedDisplay3DEnabled { get; set; }

		/// <summary>
		/// Runs an action that takes a string while interactive notifications are held back.
		/// </summary>
		void SuppressInteractiveNotifications(Action<string> action);
		IGeographicTools GeographicTools { get; }
		IInputHelper InputHelper { get; }

		/// <summary>
		/// The primary container builds views through IViewFactory; the static container manages
		/// the trace, watch, error, search, breakpoint, output and other tool windows through
		/// IViewManager.
		/// </summary>
		IViewFactory PrimaryViewContainer { get; }
		IViewManager StaticViewContainer { get; }
		/// <summary>
		/// Three GetOpenFileName overloads: by dialog mode and folder kind, by mode and starting
		/// path, or by an explicit FileFilterEntry list and folder kind.
		/// </summary>
		string GetOpenFileName(FileDialogMode type, FileFilterKind folder);
		string GetOpenFileName(FileDialogMode type, string initialPath);
		string GetOpenFileName(List<FileFilterEntry> types, FileFilterKind folder);
		string GetSaveFileName(FileDialogMode type, string suggestedName, FileFilterKind folder);
		string GetFileName(string initialDirectory, string type);
		string GetFolderName(string initialPath);
		/// <summary>
		/// Temporary file paths come from here, and RemoveTemporaryFile takes such a path back.
		/// </summary>
		string GetTemporaryFileName(FileDialogMode type);
		void RemoveTemporaryFile(string path);
		bool CopyFile(string sourceTarget, string targetTarget);
		string CreateWritableDirectory(string path);
		Stream CreateReadStream(string path);
		Stream CreateWriteStream(string path);
		bool FileExistsAndCanBeWrittenTo(string path);
		bool FolderExists(FileFilterKind directory);
		bool FileExists(string path);
		/// <summary>
		/// CreateBackupCopyOf and GetBackupNameOf both take the original path; GetBackupNameOf
		/// returns a name rather than copying anything.
		/// </summary>
		void CreateBackupCopyOf(string path);
		string GetBackupNameOf(string originalPath);

		void ShowDocumentationFor(string searchTopic);
		void ShowDocument(string filePath);
		bool OpenLink(string link);
		void OpenProjectInNewInstance(string path, bool hideMainForm);
		void CloseApplication();

		/// <summary>
		/// The answer comes back as a YesNoCancelAnswer, and the optional parent defaults to null.
		/// </summary>
		YesNoCancelAnswer AskYesNoCancelQuestion(string message, object parent = null);
		bool AskYesNoQuestion(string question);
		/// <summary>
		/// The optional yes and no captions default to null.
		/// </summary>
		bool AskYesNoQuestionAndPreferNo(string question, string yesText = null, string noText = null);
		void NotifyError(string message, bool passive = false);
		void NotifyInformation(string message, bool passive = false);
		void NotifyInformationExtended(string message, string details, string helpLink, string filePath);
		void NotifyInformationPassive(string title, string message, string details, string location, bool stopExclusiveKeyboard = false);
		void ShowInformationBox();
		/// <summary>
		/// Returns ReportFlags, a flags enumeration, so callers test individual bits rather than
		/// compare whole values.
		/// </summary>
		ReportFlags NotifyWarning(string title, string text, string location, bool showHideOption, bool report);
		/// <summary>
		/// Returns one of the three ExceptionResult values for the caller to act on.
		/// </summary>
		ExceptionResult NotifyException(System.Exception e);
		string ApplicationExePath { get; }
		string OSName { get; }
		int MyPID { get; }
		/// <summary>
		/// An array of process ids, listed next to MyPID, which holds the id of the current
		/// process.
		/// </summary>
		int[] DorvetecPIDs { get; }
		string RecoveryFilesDirectory { get; }
		Process CreateProcess(string filename, string arguments);
		void DoApplicationEvents();
		void OpenRenameInPlaceEditor(Rectangle cellBounds, string previousValue, StringValidator validator);
		IEditorHost CreateRepeatingPropertyEditor(IRowEditor array);
		IPropertyEditorHost CreatePropertyGridEditor(App.ResourceLogs.IPropertySource property);
		/// <summary>
		/// One loader per library or report kind; each IResourceLoader lists files, raises an event
		/// as a file is added, and reports cancellation.
		/// </summary>
		IResourceLoader CreateSymbolResourceLocation();
		IResourceLoader CreatePathDecoratorResourceLocation();
		IResourceLoader CreateMaterialResourceLocation();
		IResourceLoader CreateSkyBoxResourceLocation();
		IResourceLoader CreateReportResourceLocation();
		IResourceLoader CreateResourceLogReportResourceLocation();
		IResourceLoader CreateConstraintsReportResourceLocation();
		IResourceLoader CreateResourceStateReportResourceLocation();
		IResourceFile CreateResourceFor(string path);
		/// <summary>
		/// String prompts take a StringTransform delegate; PromptForInteger takes an
		/// IntegerLabelFormatter and returns int?, so callers must handle a missing value.
		/// </summary>
		string PromptForString(string title, string promptMessage, string initialValue, StringTransform validator);
		int? PromptForInteger(string title, string message, Point screenLocation, int? defaultValue, IntegerLabelFormatter formatter);
		string PromptForAutocompleteString(string title, string promptMessage, string initialValue, string[] options, StringTransform validator);
		string PromptForText(string title, string message, string initialText);
		string PromptForText(string title, string initialValue, string of, string result, string input);
		System.DateTime PromptForDateTime(string title, string caption, System.DateTime dt);
		string PromptForXSLT(string location, string title, string message, string initialText);
		IProgressReporter CreateProgressNotification();
		/// <summary>
		/// This and NotifyInLongOperation return an IDisposable, so the span they cover can be
		/// bounded with a using block.
		/// </summary>
		IDisposable NotifyUserCodeRunning();
		void ShowHelp();
		bool PromptForImport(AnimationTarget pfi);
		bool PromptForEdit(AnimationTarget pfi);
		StreamEntry OpenTraceStream(string path);
		ISessionProvider ClipboardService { get; }
		bool SendEmailTo(string address, string subject, string attachmentLocation, string message, bool emailOption);
		/// <summary>
		/// Returns an untyped timer handle that CancelCountdown accepts; endTimer takes an object,
		/// matching the type of the data argument.
		/// </summary>
		object StartCountdown(int milliseconds, object data, Action<object> endTimer);
		void CancelCountdown(object timer);
		string ModelViewConfiguration { get; }
		bool PromptWithDataList(object bg, string title, string text, bool fix = false, bool pastable = false);
		bool PromptWithObject(object cb, string title);
		bool PromptWithCategorizedObject(object cb, string title, string emphasis);
		object PromptForSelection(string title, string message, object[] values);
		void OpenReportDesigner(object i, string location);
		IDisposable NotifyInLongOperation();
		Stream LoadDocumentTransform();
		ILogSink Log { get; }
		System.Collections.Generic.IEnumerable<string> AvailableSimBits { get; }
		System.Collections.Generic.IEnumerable<string> AvailableProjectTemplates { get; }
		void DeferExecution(Action action);
		/// <summary>
		/// The tags dictionary is passed by ref, so the designer may replace it, and the edited
		/// dashboard comes back as bytes.
		/// </summary>
		byte[] OpenDashboardDesigner(Stream input, string initialFilePath, Func<string, object> clone,
			IEnumerable<string> srcs, ref Dictionary<string, Dorvetec.Containers.DashboardChartItem> tags, string text);
		/// <summary>
		/// Both rename methods read a dashboard stream, map names through the given function, and
		/// return the result as new bytes.
		/// </summary>
		byte[] RenameDashboardDataSourceReferences(Stream data, Func<string, string> cloner);
		byte[] RenameDashboardFieldReferences(Stream b, string dataSourceName, Func<string, string> denseNameChange);
		/// <summary>
		/// This OpenReportDesigner overload takes and returns definition bytes, unlike the void
		/// overload above.
		/// </summary>
		byte[] OpenReportDesigner(byte[] reportDefinition, string reportFile, object parentModelLocation);
		/// <summary>
		/// Shows the values as a histogram with the given number of intervals, plus key-value rows
		/// of extra information.
		/// </summary>
		void ShowHistogram(IEnumerable<double> values, int intervals, IEnumerable<KeyValuePair<string, string>> information, string title);
		IAppSettings AppSettingsStorage { get; }
	}
}
