/*
 * Runs a license management dialog that shows license and server status, lets the user activate a
 * key, change the license server, roam a license out or return it, and pick a specific license to
 * request. Almost every action calls into the shared LicenseManager and then re-runs
 * UpdateDisplay, which sets which controls are enabled, and UpdateMessageText, which fills the
 * status boxes. Activation runs the blocking Authenticate call on a BackgroundWorker and reports
 * the result when the worker completes. The updateLock suppresses the combo box's selection
 * handler while the form fills that list itself.
 */
using System;
using System.Windows.Forms;
using App.ResourceLocations;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using Presentation;
using Timeline;

namespace App.Interop;
/// <summary>
/// Form used to manage license authentication and server setup
/// </summary>

internal class LicenseManagementForm : DevExpress.XtraEditors.XtraForm {

	/// <summary>
	/// Held while the form sets control values itself; OnRequestSelectionChanged returns early
	/// while it is held, so filling the license combo does not set a default license or restart the
	/// manager.
	/// </summary>
	private readonly UpdateLock updateLock = new UpdateLock(null);

	/// <summary>
	/// The single LicenseManager every query and action in the form goes through; it is supplied by
	/// the caller.
	/// </summary>
	private LicenseManager licenseManager;

	/// <summary>
	/// Set only by the license-type link, so the caller can ask IsCloseRequested after the dialog
	/// closes to tell that exit apart from the Close button.
	/// </summary>
	private bool closeRequested;


	/// <summary>
	/// Creates a new instance of LicenseManagementForm
	/// </summary>
	public LicenseManagementForm(LicenseManager license, string activationKey) {
		InitializeComponent();
		this.licenseManager = license;
		// The count only replaces the roaming-day maximum when positive, so a return of 14 gives a
		// range of 1 to 14, while 0 keeps the range of 1 to 30 set in InitializeComponent.
		int iMaxRoamingDays = this.licenseManager.GetLicenseCount();
		if (iMaxRoamingDays > 0) {
			this.RoamingDaysSpinEdit.Properties.MaxValue = iMaxRoamingDays;
		}

		// A passed-in key is sorted into one of two uses: a serial key goes into the activation
		// box, and a server line or host:port endpoint is kept for OnShown. Anything else is
		// ignored.
		if (!string.IsNullOrWhiteSpace(activationKey)) {
			if (this.licenseManager.IsSerialKey(activationKey)) {
				using (this.updateLock.BeginUpdate()) {
					this.ActivationKeyTextEdit.Text = activationKey;
				}

				// Set focus to the activation code, as the user can just hit Activate now
				this.ActiveControl = this.ActivationKeyTextEdit; 
			} else {
				string hostname; // ignored
				uint port;
				// The parsed hostname and port are discarded; TryParseEndpoint only decides
				// whether the raw string is kept as the pending address.
				if (this.licenseManager.IsCustomerServerLine(activationKey) || 
				    this.licenseManager.TryParseEndpoint(activationKey, out hostname, out port)) {
					// The server dialog is not opened here but in OnShown, so it appears only once
					// this form is on screen.
					this.pendingServerAddress = activationKey;
				}
			}
		}


		this.NodeLockedHostIdsTextEdit.Text = this.licenseManager.GetLicenseInfo();
		// The copy button is usable only when there is host id text to copy.
		this.CopyHostIdsToClipboardButton.Enabled = this.NodeLockedHostIdsTextEdit.Text.Length > 0;

		// Passing true holds the update lock while the license combo is first filled, so setting
		// its selected index does not trigger a license restart during construction.
		UpdateDisplay(true);
		this.UpdateMessageText();
	}


	protected override void OnShown(EventArgs e) {
		base.OnShown(e);
		if (pendingServerAddress != null) {
			GoToLicenseServer(pendingServerAddress);
		}
	}


	/// <summary>
	/// Works out which controls are enabled from the license state, checks the typed key, and fills
	/// the license combo whenever its list is empty. Callers that clear the list first force it to
	/// be reloaded.
	/// </summary>
	private void UpdateDisplay(bool initialUpdate = false) {

		bool serverConnected = licenseManager.HasCheckout();
		bool localFileOrNodeReady = !licenseManager.IsTemporary();
		bool accessReturned = licenseManager.IsRoamedLicenseHandle(), currentlyHasRoaming = licenseManager.IsRehostLicense();
		bool busyAuthenticating = authenticateThread.IsBusy;

		// A cloud license counts as not locally ready, which keeps the roaming description and
		// both roaming groups disabled.
		if (licenseManager.IsCloudLicense())
			localFileOrNodeReady = false;

		ChangeServerSettingsButton.Enabled = !accessReturned && !currentlyHasRoaming;

		RoamingOptionsDescription.Enabled = serverConnected && localFileOrNodeReady;

		AcquireRoamGroup.Enabled = serverConnected && localFileOrNodeReady && !accessReturned && !currentlyHasRoaming;

		// By C# precedence this reads serverConnected && ((localFileOrNodeReady & accessReturned)
		// | currentlyHasRoaming), so the return group is enabled only when serverConnected is
		// true.
		ReturnRoamGroup.Enabled = serverConnected && localFileOrNodeReady & accessReturned | currentlyHasRoaming;

		ActivationKeyTextEdit.Enabled = !busyAuthenticating;

		string currentActivationKey = ActivationKeyTextEdit.Text.Trim();
		bool enableActivateButton = false;
		// Runs on every edit of the key box, through OnActivationKeyChanged, inside a
		// long-operation notice. The two statuses that enable the button are the same ones
		// OnActivateButtonClick stops with an explanatory message.
		using (DialogHost.GetOwner().NotifyInLongOperation()) {
			ActivationResults.ActivationResult status = licenseManager.GetConfigValue(currentActivationKey);

			enableActivateButton = status == ActivationResults.ActivationResult.NodeLockedOrCloud || status == ActivationResults.ActivationResult.ServerFloating;
		}
		ActivateButton.Enabled = !busyAuthenticating && 
			(licenseManager.IsSerialKey(currentActivationKey) || enableActivateButton);

		RequestSpecificLicenseDescription.Enabled = !accessReturned && !currentlyHasRoaming;

		RequestSpecificLicenseComboBoxEdit.Enabled = !accessReturned && !currentlyHasRoaming;

		if (RequestSpecificLicenseComboBoxEdit.Properties.Items.Count == 0) {
			// A using statement with a null resource is legal and disposes nothing, so only the
			// initial update holds the lock. On other calls, setting SelectedIndex can reach
			// OnRequestSelectionChanged and restart licensing.
			using (initialUpdate ? (IDisposable)updateLock.BeginUpdate() : null) {
				RequestSpecificLicenseComboBoxEdit.Properties.Items.AddRange(this.licenseManager.GetLicenseOptions(out int selectedIndex));

				RequestSpecificLicenseComboBoxEdit.SelectedIndex = selectedIndex;
			}
		}
	}

	/// <summary>
	/// Fills the two read-only status boxes. Each chain stops at the first true check, so the order
	/// of the checks sets which message wins when several states hold at once.
	/// </summary>
	private void UpdateMessageText() {
	
	       if (!licenseManager.IsHandleValid())
		{
			this.ServerStatusTextEdit.Text = LicenseMessages.GetServerUninitializedMessage();
		}
		else
		{
			// Server text falls back in this order: the live server address, "(cloud)" for a
			// rehost license, the ServerName application setting, then a generic unknown message.
			string hostId = licenseManager.GetServerAddress();
			if (!string.IsNullOrWhiteSpace(hostId))
			{
				this.ServerStatusTextEdit.Text = string.Format(LicenseMessages.GetServerConnectedMessage(), hostId);
			}
			else if (licenseManager.IsRehostLicense())
			{
				this.ServerStatusTextEdit.Text = string.Format(LicenseMessages.GetServerNotConnectedMessage(), "(cloud)");
			}
			else
			{
				AppSettingsReader configNamedStore = new AppSettingsReader();
				hostId = configNamedStore.GetValue("ServerName");
				if (!string.IsNullOrWhiteSpace(hostId))
					this.ServerStatusTextEdit.Text = string.Format(LicenseMessages.GetServerNotConnectedMessage(), hostId);
				else
					this.ServerStatusTextEdit.Text = LicenseMessages.GetServerUnknownMessage();
			}
		}
		if (!licenseManager.HasCheckout())
		{
			this.LicenseStatusTextEdit.Text = LicenseMessages.GetUnlicensedMessage();
		}
		else
		{
			// The edition string is put into whichever licensed message applies. A rehost license
			// takes priority over the temporary, roamed and cloud checks below.
			string status = licenseManager.GetEdition();
		
			if(licenseManager.IsRehostLicense()){
				this.LicenseStatusTextEdit.Text = string.Format(LicenseMessages.GetLicensedCloudFloatingAndRoamedMessage(), status);
			}else if (licenseManager.IsTemporary()){
				this.LicenseStatusTextEdit.Text = string.Format(LicenseMessages.GetNodeLockedMessage(), status);
			}else if(licenseManager.IsRoamedLicenseHandle()){
			   	this.LicenseStatusTextEdit.Text = string.Format(LicenseMessages.GetLicensedFloatingAndRoamedMessage(), status);
			}else if(licenseManager.IsCloudLicense()){
				this.LicenseStatusTextEdit.Text = string.Format(LicenseMessages.GetLicensedCloudFloatingMessage(), status);
			}else{
				this.LicenseStatusTextEdit.Text = string.Format(LicenseMessages.GetLicensedFloatingMessage(), status);
			}
		}
	}

	private void ChangeServerSettings(object sender, EventArgs e) {
		this.GoToLicenseServer(null);
	}


	private readonly string pendingServerAddress;

	/// <summary>
	/// Opens the server dialog, optionally prefilled with an address from the constructor. Nothing
	/// changes unless it returns OK.
	/// </summary>
	private void GoToLicenseServer(string address = null) {
		LicenseRequestDialog servConfig = new LicenseRequestDialog(licenseManager, address);
		if (servConfig.ShowDialog() == DialogResult.OK) {

			string errorMessage = null;
			// License files are written only when the dialog gave a server or server info.
			// Otherwise errorMessage stays null and no error box is shown.
			if (!string.IsNullOrWhiteSpace(servConfig.LicenseServer) || !string.IsNullOrWhiteSpace(servConfig.LicenseServerInfo)) {
				licenseManager.WriteLicenseFiles(servConfig.LicenseServer, servConfig.GetLicenseServerPort(), servConfig.LicenseServerInfo, out errorMessage);
			}
			if (errorMessage != null) {
				MessageBox.Show(this, errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}


			// The list is emptied so UpdateDisplay(true) reloads the options for the new server
			// under the update lock.
			RequestSpecificLicenseComboBoxEdit.Properties.Items.Clear();
			this.UpdateDisplay(true);
			UpdateMessageText();
		}
	}

	 
	private void AcquireAccess(object sender, EventArgs e) {
		string errorMessage = null;
		// The spin edit holds whole days (IsFloatValue is false), so the decimal-to-int cast drops
		// nothing. A failed roam shows the manager's error text as detail.
		if (!licenseManager.RoamLicense((int)RoamingDaysSpinEdit.Value, ref errorMessage)) {
			DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetLicensingTitle(), LicenseMessages.GetUnableToRoamMessage(), errorMessage, null);
		}

		// No initial flag and no cleared list here, so the license combo keeps its current
		// options.
		UpdateDisplay();
		UpdateMessageText();
	}


	private void ReturnAccess(object sender, EventArgs e) {
		// The progress notice is disposed before the display refresh, so status is re-read only
		// after the return call has finished.
		using (IProgressReporter progress = DialogHost.GetOwner().CreateProgressNotification()) {
			progress.OnProgress(LicenseMessages.GetContactingLicenseServerMessage(), 0);
			string errorMessage = null;
			if (!licenseManager.ReturnRoamedLicense(ref errorMessage)) {
				DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetLicensingTitle(), LicenseMessages.GetUnableToUnroamMessage(), errorMessage, null);
			}
		}
		RequestSpecificLicenseComboBoxEdit.Properties.Items.Clear(); // forces a fresh look at status, in case a selected month is no longer available.
		UpdateDisplay(true);
		UpdateMessageText();
	}


	public bool IsCloseRequested() {
		return closeRequested;
	}


	private void OnLicenseLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
		closeRequested = true;
		this.Close();
	}

	/// <summary>
	/// Fired when the user picks from the license combo, and also when the form sets its index
	/// outside the update lock. It stores the choice as the default and restarts licensing to try
	/// it.
	/// </summary>
	private void OnRequestSelectionChanged(object sender, EventArgs e) {

		if (updateLock.IsUpdating())
			return;

		licenseManager.SetDefaultLicense(RequestSpecificLicenseComboBoxEdit.SelectedItem);

		bool anyLicenseFound;
		using (DialogHost.GetOwner().NotifyInLongOperation()) {
			using (IProgressReporter progress = DialogHost.GetOwner().CreateProgressNotification()) {
				progress.OnProgress(string.Empty, -1);
				// Restart returns false when no license could be obtained. The display is
				// refreshed first, then the message names the requested item.
				anyLicenseFound = licenseManager.Restart();
			}
		}

		UpdateDisplay();
		UpdateMessageText();
		if (!anyLicenseFound) {
			DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetLicensingTitle(), string.Format(LicenseMessages.GetSpecificLicenseNotAvailableMessage(), this.RequestSpecificLicenseComboBoxEdit.SelectedItem), null, null);
			return;
		}
	}

	private void OnActivationKeyChanged(object sender, EventArgs e) {
		UpdateDisplay();
	}


	/// <summary>
	/// Screens the typed key before asking for confirmation. The two statuses stopped here get a
	/// specific explanation and never start authentication.
	/// </summary>
	private void OnActivateButtonClick(object sender, EventArgs e) {

		//Check and Validate the activation key here before launching the Background Thread
		using (DialogHost.GetOwner().NotifyInLongOperation()) {
			// This check passes the raw text, while the button-enable check and the authentication
			// use the trimmed key.
			ActivationResults.ActivationResult status = this.licenseManager.GetConfigValue(ActivationKeyTextEdit.Text);
			if (status == ActivationResults.ActivationResult.NodeLockedOrCloud) {
				DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetDorvetecLicensingTitle(),
				                                                  null,
				                                                  LicenseMessages.GetInvalidAuthenticationKeyNodeLockedOrCloudMessage(),
				                                                  null);
				return;
			} else if (status == ActivationResults.ActivationResult.ServerFloating) {
				DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetDorvetecLicensingTitle(),
				                                                  null,
				                                                  LicenseMessages.GetInvalidAuthenticationKeyServerFloatingMessage(),
				                                                  null);
				return;
			}
		}

		// Button2 is the default, so pressing Enter on the warning cancels activation.
		if (MessageBox.Show(LicenseMessages.GetConfirmActivationMessage(), LicenseMessages.GetConfirmActivationTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.OK)
			return;

		//Calling Background Thread to Authenticate 
		this.OnAuthenticateThread(this.ActivationKeyTextEdit.Text.Trim());

	}

 
	//Beginning of Authenticate Thread
	private void OnAuthenticateThread(string activationKey) {

		// Repaints first so the confirmation box is cleared before the wait cursor appears. The
		// button is disabled at once because UpdateDisplay only sees IsBusy after the worker has
		// started.
		this.Refresh();
		this.Cursor = Cursors.WaitCursor;
		ActivateButton.Enabled = false;

		//Starting the Authentication Thread
		authenticateThread.RunWorkerAsync(activationKey);
	}

	/// <summary>
	/// Runs on the worker thread and touches no controls. Every outcome, including an exception, is
	/// passed back through e.Result, so the completed handler never has to read e.Error.
	/// </summary>
	private void authenticateThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {

		string activationKey = e.Argument as string;

		try {

			string errorMessage;
			int warningCode;

			//Authenticate 
			bool successAuthenticating = this.licenseManager.Authenticate(activationKey, 
			                                                   out warningCode, 
			                                                   out errorMessage);

			// warningCode is not used; only the success flag and error text are passed on.
			e.Result = new AuthenticationResult { Authenticated = successAuthenticating, ErrorMessage = errorMessage };

		} catch (Exception ex) {

			//Store Exception to the result
			e.Result = ex;

		}
	}

	/// <summary>
	/// Restores the cursor and button, then handles the result in three cases: an
	/// AuthenticationResult, a caught Exception, or anything else, which is reported as an invalid
	/// key.
	/// </summary>
	private void authenticateThread_RunWorkerCompleted(object sender, 
	                                                   System.ComponentModel.RunWorkerCompletedEventArgs e) {

		this.Cursor = Cursors.Default;
		this.ActivateButton.Enabled = true;

		// The button is re-enabled here unconditionally; on success the UpdateDisplay call below
		// recomputes it from the new state.
		AuthenticationResult loginResult = e.Result as AuthenticationResult;
		if (loginResult != null) {

			//Successful Activation
			if (loginResult.Authenticated) {
				//Remove existing latent text in Activation key text box
				this.ActivationKeyTextEdit.Text = string.Empty;

				MessageBox.Show(LicenseMessages.GetPatThemOnTheBackMessage(), LicenseMessages.GetLicenseInstalledText(), MessageBoxButtons.OK, MessageBoxIcon.Information);

				// Clearing the key also raises EditValueChanged and so runs UpdateDisplay once
				// before this clear. The clear then makes the UpdateDisplay(true) call below
				// reload the options under the update lock.
				this.RequestSpecificLicenseComboBoxEdit.Properties.Items.Clear(); // forces a fresh look at status, in case a pending activation is now satisfied, or a specific request is denied. 
				                                   
				UpdateDisplay(true);
				UpdateMessageText();
			} else {
				DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetAuthenticationErrorTitle(), 
				                                                  null, 
				                                                  loginResult.ErrorMessage,
				                                                  null);
			}
			return;
		}

		Exception exception = e.Result as Exception;
		if (exception != null) {

			//Exception was caught in the background thread. Display an info balloon
			DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetAuthenticationErrorTitle(),
			                                                  null, 
			                                                  exception.Message,
			                                                  exception.StackTrace);
			return;
		}

		//Error Balloon. Alert the user about the error
		var errorMessage = string.Format(LicenseMessages.GetInvalidAuthenticationKeyMessage(), this.ActivationKeyTextEdit.Text);
		DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetInvalidAuthenticationKeyTitle(), 
		                                                  null,
		                                                  errorMessage,
		                                                  null);
	}

	/// <summary>
	/// Wired to the copy button's Click. Empty host id text leaves the clipboard untouched.
	/// </summary>
	private void OnHostIdsTextBoxClick(object sender, EventArgs e) {
		if (this.NodeLockedHostIdsTextEdit.Text.Length > 0) {
			//Copy to the clipboard
			Clipboard.SetText(this.NodeLockedHostIdsTextEdit.Text);
		}
	}

	/// <summary>
	/// Refuses to close while authentication runs, so RunWorkerCompleted can still update the
	/// form's controls. Because base.OnFormClosing is skipped, FormClosing subscribers are not
	/// notified of the refused attempt.
	/// </summary>
	protected override void OnFormClosing(FormClosingEventArgs e) {
		if (authenticateThread.IsBusy) {
			//So not calling OnFormClosing overridable method of the base class
			e.Cancel = true;
			return;
		}
		base.OnFormClosing(e);
	}

	/// <summary>
	/// Disposes the designer component container, then lets the base form dispose its controls.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private System.ComponentModel.IContainer components = null;
	private SimpleButton CloseButton;
	private LabelControl RoamingOptionsDescription;
	private LabelControl RoamingDaysDescription;
	private SimpleButton RoamButton;
	private LabelControl ReturnRoamDescription;
	private SimpleButton ReturnRoamButton;
	private SpinEdit RoamingDaysSpinEdit;
	private LayoutControl layoutControl1;
	private TextEdit ServerStatusTextEdit;
	private LayoutControlGroup layoutControlGroup1;
	private LayoutControlItem layoutControlItem1;
	private LayoutControlItem layoutControlItem2;
	private LayoutControlItem layoutControlItem3;
	private LayoutControlGroup ReturnRoamGroup;
	private LayoutControlItem layoutControlItem5;
	private LayoutControlItem layoutControlItem6;
	private LayoutControlGroup AcquireRoamGroup;
	private LayoutControlItem layoutControlItem4;
	private LayoutControlItem layoutControlItem7;
	private SimpleButton ChangeServerSettingsButton;
	private LayoutControlItem layoutControlItem9;
	private LayoutControlItem layoutControlItem8;
	private LinkLabel changeLicenseTypeLink;
	private LayoutControlItem layoutControlItem10;
	private ComboBoxEdit RequestSpecificLicenseComboBoxEdit;
	private LayoutControlItem layoutControlItem12;
	private LabelControl RequestSpecificLicenseDescription;
	private LayoutControlItem layoutControlItem11;
	private EmptySpaceItem emptySpaceItem1;
	private EmptySpaceItem emptySpaceItem2;
	private EmptySpaceItem emptySpaceItem3;
	private EmptySpaceItem emptySpaceItem4;
	private TextEdit LicenseStatusTextEdit;
	private LayoutControlItem layoutControlItem13;
	private EmptySpaceItem emptySpaceItem5;
	private LabelControl labelControl1;
	private TextEdit ActivationKeyTextEdit;
	private SimpleButton ActivateButton;
	private EmptySpaceItem emptySpaceItem6;
	private LayoutControlGroup layoutControlGroup2;
	private LayoutControlItem layoutControlItem15;
	private LayoutControlItem layoutControlItem14;
	private LayoutControlItem layoutControlItem16;
	/// <summary>
	/// The worker that carries activation off the UI thread. Its DoWork and RunWorkerCompleted
	/// handlers are attached in InitializeComponent.
	/// </summary>
	private System.ComponentModel.BackgroundWorker authenticateThread;
	private TextEdit NodeLockedHostIdsTextEdit;
	private LayoutControlItem layoutControlItem17;
	private SimpleButton CopyHostIdsToClipboardButton;
	private LayoutControlItem layoutControlItem18;

	/// <summary>
	/// Builds the controls and layout, loads localized text and images from the form's resources,
	/// wires every event handler used above, and sets the roaming-day range to 1 to 30 before the
	/// constructor may lower the maximum.
	/// </summary>
	private void InitializeComponent() {
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseManagementForm));
		this.CloseButton = new SimpleButton();
		this.layoutControl1 = new LayoutControl();
		this.CopyHostIdsToClipboardButton = new SimpleButton();
		this.NodeLockedHostIdsTextEdit = new TextEdit();
		this.RequestSpecificLicenseDescription = new LabelControl();
		this.changeLicenseTypeLink = new LinkLabel();
		this.ChangeServerSettingsButton = new SimpleButton();
		this.RoamingDaysSpinEdit = new SpinEdit();
		this.labelControl1 = new LabelControl();
		this.RoamingOptionsDescription = new LabelControl();
		this.ReturnRoamDescription = new LabelControl();
		this.ReturnRoamButton = new SimpleButton();
		this.ServerStatusTextEdit = new TextEdit();
		this.RoamingDaysDescription = new LabelControl();
		this.RoamButton = new SimpleButton();
		this.RequestSpecificLicenseComboBoxEdit = new ComboBoxEdit();
		this.LicenseStatusTextEdit = new TextEdit();
		this.ActivationKeyTextEdit = new TextEdit();
		this.ActivateButton = new SimpleButton();
		this.layoutControlGroup1 = new LayoutControlGroup();
		this.ReturnRoamGroup = new LayoutControlGroup();
		this.layoutControlItem5 = new LayoutControlItem();
		this.layoutControlItem6 = new LayoutControlItem();
		this.AcquireRoamGroup = new LayoutControlGroup();
		this.layoutControlItem2 = new LayoutControlItem();
		this.layoutControlItem3 = new LayoutControlItem();
		this.layoutControlItem4 = new LayoutControlItem();
		this.layoutControlItem7 = new LayoutControlItem();
		this.layoutControlItem8 = new LayoutControlItem();
		this.layoutControlItem10 = new LayoutControlItem();
		this.layoutControlItem11 = new LayoutControlItem();
		this.emptySpaceItem1 = new EmptySpaceItem();
		this.emptySpaceItem2 = new EmptySpaceItem();
		this.layoutControlItem12 = new LayoutControlItem();
		this.emptySpaceItem4 = new EmptySpaceItem();
		this.layoutControlItem13 = new LayoutControlItem();
		this.emptySpaceItem6 = new EmptySpaceItem();
		this.layoutControlGroup2 = new LayoutControlGroup();
		this.layoutControlItem15 = new LayoutControlItem();
		this.layoutControlItem14 = new LayoutControlItem();
		this.layoutControlItem17 = new LayoutControlItem();
		this.layoutControlItem18 = new LayoutControlItem();
		this.layoutControlItem16 = new LayoutControlItem();
		this.layoutControlItem1 = new LayoutControlItem();
		this.layoutControlItem9 = new LayoutControlItem();
		this.emptySpaceItem3 = new EmptySpaceItem();
		this.emptySpaceItem5 = new EmptySpaceItem();
		this.authenticateThread = new System.ComponentModel.BackgroundWorker();
		((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
		this.layoutControl1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.NodeLockedHostIdsTextEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.RoamingDaysSpinEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.ServerStatusTextEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.RequestSpecificLicenseComboBoxEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.LicenseStatusTextEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.ActivationKeyTextEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.ReturnRoamGroup)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.AcquireRoamGroup)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem10)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem11)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem12)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem13)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup2)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem15)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem14)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem17)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem18)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem16)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).BeginInit();
		this.SuspendLayout();
		// 
		// CloseButton
		// 
		resources.ApplyResources(this.CloseButton, "CloseButton");
		this.CloseButton.DialogResult = DialogResult.OK;
		this.CloseButton.Name = "CloseButton";
		this.CloseButton.StyleController = this.layoutControl1;
		// 
		// layoutControl1
		// 
		this.layoutControl1.AllowCustomization = false;
		resources.ApplyResources(this.layoutControl1, "layoutControl1");
		this.layoutControl1.Controls.Add(this.CopyHostIdsToClipboardButton);
		this.layoutControl1.Controls.Add(this.NodeLockedHostIdsTextEdit);
		this.layoutControl1.Controls.Add(this.RequestSpecificLicenseDescription);
		this.layoutControl1.Controls.Add(this.changeLicenseTypeLink);
		this.layoutControl1.Controls.Add(this.ChangeServerSettingsButton);
		this.layoutControl1.Controls.Add(this.CloseButton);
		this.layoutControl1.Controls.Add(this.RoamingDaysSpinEdit);
		this.layoutControl1.Controls.Add(this.labelControl1);
		this.layoutControl1.Controls.Add(this.RoamingOptionsDescription);
		this.layoutControl1.Controls.Add(this.ReturnRoamDescription);
		this.layoutControl1.Controls.Add(this.ReturnRoamButton);
		this.layoutControl1.Controls.Add(this.ServerStatusTextEdit);
		this.layoutControl1.Controls.Add(this.RoamingDaysDescription);
		this.layoutControl1.Controls.Add(this.RoamButton);
		this.layoutControl1.Controls.Add(this.RequestSpecificLicenseComboBoxEdit);
		this.layoutControl1.Controls.Add(this.LicenseStatusTextEdit);
		this.layoutControl1.Controls.Add(this.ActivationKeyTextEdit);
		this.layoutControl1.Controls.Add(this.ActivateButton);
		this.layoutControl1.Name = "layoutControl1";
		this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(1202, 152, 779, 745);
		this.layoutControl1.Root = this.layoutControlGroup1;
		// 
		// CopyHostIdsToClipboardButton
		// 
		this.CopyHostIdsToClipboardButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("CopyHostIdsToClipboardButton.ImageOptions.Image")));
		resources.ApplyResources(this.CopyHostIdsToClipboardButton, "CopyHostIdsToClipboardButton");
		this.CopyHostIdsToClipboardButton.Name = "CopyHostIdsToClipboardButton";
		this.CopyHostIdsToClipboardButton.StyleController = this.layoutControl1;
		this.CopyHostIdsToClipboardButton.Click += new EventHandler(this.OnHostIdsTextBoxClick);
		// 
		// NodeLockedHostIdsTextEdit
		// 
		resources.ApplyResources(this.NodeLockedHostIdsTextEdit, "NodeLockedHostIdsTextEdit");
		this.NodeLockedHostIdsTextEdit.Name = "NodeLockedHostIdsTextEdit";
		this.NodeLockedHostIdsTextEdit.Properties.ReadOnly = true;
		this.NodeLockedHostIdsTextEdit.StyleController = this.layoutControl1;
		this.NodeLockedHostIdsTextEdit.TabStop = false;
		// 
		// RequestSpecificLicenseDescription
		// 
		resources.ApplyResources(this.RequestSpecificLicenseDescription, "RequestSpecificLicenseDescription");
		this.RequestSpecificLicenseDescription.Name = "RequestSpecificLicenseDescription";
		this.RequestSpecificLicenseDescription.StyleController = this.layoutControl1;
		// 
		// changeLicenseTypeLink
		// 
		resources.ApplyResources(this.changeLicenseTypeLink, "changeLicenseTypeLink");
		this.changeLicenseTypeLink.Name = "changeLicenseTypeLink";
		this.changeLicenseTypeLink.TabStop = true;
		this.changeLicenseTypeLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnLicenseLinkClicked);
		// 
		// ChangeServerSettingsButton
		// 
		resources.ApplyResources(this.ChangeServerSettingsButton, "ChangeServerSettingsButton");
		this.ChangeServerSettingsButton.Name = "ChangeServerSettingsButton";
		this.ChangeServerSettingsButton.StyleController = this.layoutControl1;
		this.ChangeServerSettingsButton.Click += new EventHandler(this.ChangeServerSettings);
		// 
		// RoamingDaysSpinEdit
		// 
		resources.ApplyResources(this.RoamingDaysSpinEdit, "RoamingDaysSpinEdit");
		this.RoamingDaysSpinEdit.Name = "RoamingDaysSpinEdit";
		this.RoamingDaysSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton()});
		this.RoamingDaysSpinEdit.Properties.IsFloatValue = false;
		this.RoamingDaysSpinEdit.Properties.Mask.EditMask = resources.GetString("RoamingDaysSpinEdit.Properties.Mask.EditMask");
		this.RoamingDaysSpinEdit.Properties.MaxValue = new decimal(new int[] { 30, 0, 0, 0 });
		this.RoamingDaysSpinEdit.Properties.MinValue = new decimal(new int[] { 1, 0, 0, 0 });
		this.RoamingDaysSpinEdit.StyleController = this.layoutControl1;
		// 
		// labelControl1
		// 
		resources.ApplyResources(this.labelControl1, "labelControl1");
		this.labelControl1.Name = "labelControl1";
		this.labelControl1.StyleController = this.layoutControl1;
		// 
		// RoamingOptionsDescription
		// 
		resources.ApplyResources(this.RoamingOptionsDescription, "RoamingOptionsDescription");
		this.RoamingOptionsDescription.Name = "RoamingOptionsDescription";
		this.RoamingOptionsDescription.StyleController = this.layoutControl1;
		// 
		// ReturnRoamDescription
		// 
		resources.ApplyResources(this.ReturnRoamDescription, "ReturnRoamDescription");
		this.ReturnRoamDescription.Name = "ReturnRoamDescription";
		this.ReturnRoamDescription.StyleController = this.layoutControl1;
		// 
		// ReturnRoamButton
		// 
		resources.ApplyResources(this.ReturnRoamButton, "ReturnRoamButton");
		this.ReturnRoamButton.Name = "ReturnRoamButton";
		this.ReturnRoamButton.StyleController = this.layoutControl1;
		this.ReturnRoamButton.Click += new EventHandler(this.ReturnAccess);
		// 
		// ServerStatusTextEdit
		// 
		resources.ApplyResources(this.ServerStatusTextEdit, "ServerStatusTextEdit");
		this.ServerStatusTextEdit.Name = "ServerStatusTextEdit";
		this.ServerStatusTextEdit.Properties.ReadOnly = true;
		this.ServerStatusTextEdit.StyleController = this.layoutControl1;
		this.ServerStatusTextEdit.TabStop = false;
		// 
		// RoamingDaysDescription
		// 
		resources.ApplyResources(this.RoamingDaysDescription, "RoamingDaysDescription");
		this.RoamingDaysDescription.Name = "RoamingDaysDescription";
		this.RoamingDaysDescription.StyleController = this.layoutControl1;
		// 
		// RoamButton
		// 
		resources.ApplyResources(this.RoamButton, "RoamButton");
		this.RoamButton.Name = "RoamButton";
		this.RoamButton.StyleController = this.layoutControl1;
		this.RoamButton.Click += new EventHandler(this.AcquireAccess);
		// 
		// RequestSpecificLicenseComboBoxEdit
		// 
		resources.ApplyResources(this.RequestSpecificLicenseComboBoxEdit, "RequestSpecificLicenseComboBoxEdit");
		this.RequestSpecificLicenseComboBoxEdit.Name = "RequestSpecificLicenseComboBoxEdit";
		this.RequestSpecificLicenseComboBoxEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("RequestSpecificLicenseComboBoxEdit.Properties.Buttons"))))});
		this.RequestSpecificLicenseComboBoxEdit.Properties.DropDownRows = 20;
		this.RequestSpecificLicenseComboBoxEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
		this.RequestSpecificLicenseComboBoxEdit.StyleController = this.layoutControl1;
		this.RequestSpecificLicenseComboBoxEdit.SelectedIndexChanged += new EventHandler(this.OnRequestSelectionChanged);
		// 
		// LicenseStatusTextEdit
		// 
		resources.ApplyResources(this.LicenseStatusTextEdit, "LicenseStatusTextEdit");
		this.LicenseStatusTextEdit.Name = "LicenseStatusTextEdit";
		this.LicenseStatusTextEdit.Properties.ReadOnly = true;
		this.LicenseStatusTextEdit.StyleController = this.layoutControl1;
		this.LicenseStatusTextEdit.TabStop = false;
		// 
		// ActivationKeyTextEdit
		// 
		resources.ApplyResources(this.ActivationKeyTextEdit, "ActivationKeyTextEdit");
		this.ActivationKeyTextEdit.Name = "ActivationKeyTextEdit";
		this.ActivationKeyTextEdit.StyleController = this.layoutControl1;
		this.ActivationKeyTextEdit.EditValueChanged += new EventHandler(this.OnActivationKeyChanged);
		// 
		// ActivateButton
		// 
		resources.ApplyResources(this.ActivateButton, "ActivateButton");
		this.ActivateButton.Name = "ActivateButton";
		this.ActivateButton.StyleController = this.layoutControl1;
		this.ActivateButton.Click += new EventHandler(this.OnActivateButtonClick);
		// 
		// layoutControlGroup1
		// 
		resources.ApplyResources(this.layoutControlGroup1, "layoutControlGroup1");
		this.layoutControlGroup1.Items.AddRange(new BaseLayoutItem[] {
			this.ReturnRoamGroup,
			this.AcquireRoamGroup,
			this.layoutControlItem7,
			this.layoutControlItem8,
			this.layoutControlItem10,
			this.layoutControlItem11,
			this.emptySpaceItem1,
			this.emptySpaceItem2,
			this.layoutControlItem12,
			this.emptySpaceItem4,
			this.layoutControlItem13,
			this.emptySpaceItem6,
			this.layoutControlGroup2,
			this.layoutControlItem16,
			this.layoutControlItem1,
			this.layoutControlItem9,
			this.emptySpaceItem3,
			this.emptySpaceItem5});
		this.layoutControlGroup1.Name = "Root";
		this.layoutControlGroup1.Size = new System.Drawing.Size(455, 645);
		this.layoutControlGroup1.TextVisible = false;
		// 
		// ReturnRoamGroup
		// 
		resources.ApplyResources(this.ReturnRoamGroup, "ReturnRoamGroup");
		this.ReturnRoamGroup.Items.AddRange(new BaseLayoutItem[] {
			this.layoutControlItem5,
			this.layoutControlItem6});
		this.ReturnRoamGroup.Location = new System.Drawing.Point(0, 240);
		this.ReturnRoamGroup.Name = "ReturnRoamGroup";
		this.ReturnRoamGroup.Size = new System.Drawing.Size(435, 87);
		this.ReturnRoamGroup.Spacing = new DevExpress.XtraLayout.Utils.Padding(8, 8, 8, 8);
		// 
		// layoutControlItem5
		// 
		this.layoutControlItem5.Control = this.ReturnRoamDescription;
		resources.ApplyResources(this.layoutControlItem5, "layoutControlItem5");
		this.layoutControlItem5.Location = new System.Drawing.Point(0, 0);
		this.layoutControlItem5.Name = "layoutControlItem5";
		this.layoutControlItem5.Size = new System.Drawing.Size(277, 30);
		this.layoutControlItem5.TextVisible = false;
		// 
		// layoutControlItem6
		// 
		this.layoutControlItem6.Control = this.ReturnRoamButton;
		resources.ApplyResources(this.layoutControlItem6, "layoutControlItem6");
		this.layoutControlItem6.Location = new System.Drawing.Point(277, 0);
		this.layoutControlItem6.Name = "layoutControlItem6";
		this.layoutControlItem6.Size = new System.Drawing.Size(122, 30);
		this.layoutControlItem6.TextVisible = false;
		// 
		// AcquireRoamGroup
		// 
		resources.ApplyResources(this.AcquireRoamGroup, "AcquireRoamGroup");
		this.AcquireRoamGroup.Items.AddRange(new BaseLayoutItem[] {
			this.layoutControlItem2,
			this.layoutControlItem3,
			this.layoutControlItem4});
		this.AcquireRoamGroup.Location = new System.Drawing.Point(0, 101);
		this.AcquireRoamGroup.Name = "AcquireRoamGroup";
		this.AcquireRoamGroup.Size = new System.Drawing.Size(435, 139);
		this.AcquireRoamGroup.Spacing = new DevExpress.XtraLayout.Utils.Padding(8, 8, 8, 8);
		// 
		// layoutControlItem2
		// 
		this.layoutControlItem2.Control = this.RoamingDaysDescription;
		resources.ApplyResources(this.layoutControlItem2, "layoutControlItem2");
		this.layoutControlItem2.Location = new System.Drawing.Point(0, 0);
		this.layoutControlItem2.Name = "layoutControlItem2";
		this.layoutControlItem2.Size = new System.Drawing.Size(399, 56);
		this.layoutControlItem2.TextVisible = false;
		// 
		// layoutControlItem3
		// 
		this.layoutControlItem3.Control = this.RoamingDaysSpinEdit;
		resources.ApplyResources(this.layoutControlItem3, "layoutControlItem3");
		this.layoutControlItem3.Location = new System.Drawing.Point(0, 56);
		this.layoutControlItem3.Name = "layoutControlItem3";
		this.layoutControlItem3.Size = new System.Drawing.Size(277, 26);
		this.layoutControlItem3.TextSize = new System.Drawing.Size(171, 13);
		// 
		// layoutControlItem4
		// 
		this.layoutControlItem4.Control = this.RoamButton;
		resources.ApplyResources(this.layoutControlItem4, "layoutControlItem4");
		this.layoutControlItem4.Location = new System.Drawing.Point(277, 56);
		this.layoutControlItem4.Name = "layoutControlItem4";
		this.layoutControlItem4.Size = new System.Drawing.Size(122, 26);
		this.layoutControlItem4.TextVisible = false;
		// 
		// layoutControlItem7
		// 
		this.layoutControlItem7.Control = this.RoamingOptionsDescription;
		resources.ApplyResources(this.layoutControlItem7, "layoutControlItem7");
		this.layoutControlItem7.Location = new System.Drawing.Point(0, 71);
		this.layoutControlItem7.Name = "layoutControlItem7";
		this.layoutControlItem7.Size = new System.Drawing.Size(435, 30);
		this.layoutControlItem7.TextVisible = false;
		// 
		// layoutControlItem8
		// 
		this.layoutControlItem8.Control = this.CloseButton;
		resources.ApplyResources(this.layoutControlItem8, "layoutControlItem8");
		this.layoutControlItem8.Location = new System.Drawing.Point(313, 599);
		this.layoutControlItem8.Name = "layoutControlItem8";
		this.layoutControlItem8.Size = new System.Drawing.Size(122, 26);
		this.layoutControlItem8.TextVisible = false;
		// 
		// layoutControlItem10
		// 
		this.layoutControlItem10.Control = this.changeLicenseTypeLink;
		resources.ApplyResources(this.layoutControlItem10, "layoutControlItem10");
		this.layoutControlItem10.Location = new System.Drawing.Point(0, 599);
		this.layoutControlItem10.Name = "layoutControlItem10";
		this.layoutControlItem10.Size = new System.Drawing.Size(313, 26);
		this.layoutControlItem10.TextVisible = false;
		// 
		// layoutControlItem11
		// 
		this.layoutControlItem11.Control = this.RequestSpecificLicenseDescription;
		this.layoutControlItem11.Location = new System.Drawing.Point(0, 497);
		this.layoutControlItem11.Name = "layoutControlItem11";
		this.layoutControlItem11.Size = new System.Drawing.Size(435, 56);
		this.layoutControlItem11.TextVisible = false;
		// 
		// emptySpaceItem1
		// 
		this.emptySpaceItem1.Location = new System.Drawing.Point(0, 577);
		this.emptySpaceItem1.Name = "emptySpaceItem1";
		this.emptySpaceItem1.Size = new System.Drawing.Size(435, 22);
		// 
		// emptySpaceItem2
		// 
		this.emptySpaceItem2.Location = new System.Drawing.Point(0, 327);
		this.emptySpaceItem2.Name = "emptySpaceItem2";
		this.emptySpaceItem2.Size = new System.Drawing.Size(435, 21);
		// 
		// layoutControlItem12
		// 
		this.layoutControlItem12.Control = this.RequestSpecificLicenseComboBoxEdit;
		this.layoutControlItem12.Location = new System.Drawing.Point(0, 553);
		this.layoutControlItem12.Name = "layoutControlItem12";
		this.layoutControlItem12.Size = new System.Drawing.Size(419, 24);
		resources.ApplyResources(this.layoutControlItem12, "layoutControlItem12");
		this.layoutControlItem12.TextAlignMode = TextAlignModeItem.AutoSize;
		this.layoutControlItem12.TextSize = new System.Drawing.Size(121, 13);
		this.layoutControlItem12.TextToControlDistance = 5;
		// 
		// emptySpaceItem4
		// 
		this.emptySpaceItem4.Location = new System.Drawing.Point(419, 553);
		this.emptySpaceItem4.Name = "emptySpaceItem4";
		this.emptySpaceItem4.Size = new System.Drawing.Size(16, 24);
		// 
		// layoutControlItem13
		// 
		this.layoutControlItem13.Control = this.LicenseStatusTextEdit;
		resources.ApplyResources(this.layoutControlItem13, "layoutControlItem13");
		this.layoutControlItem13.Location = new System.Drawing.Point(0, 0);
		this.layoutControlItem13.Name = "layoutControlItem13";
		this.layoutControlItem13.Size = new System.Drawing.Size(435, 24);
		this.layoutControlItem13.TextAlignMode = TextAlignModeItem.AutoSize;
		this.layoutControlItem13.TextSize = new System.Drawing.Size(73, 13);
		this.layoutControlItem13.TextToControlDistance = 5;
		// 
		// emptySpaceItem6
		// 
		this.emptySpaceItem6.Location = new System.Drawing.Point(0, 487);
		this.emptySpaceItem6.Name = "emptySpaceItem6";
		this.emptySpaceItem6.Size = new System.Drawing.Size(435, 10);
		// 
		// layoutControlGroup2
		// 
		this.layoutControlGroup2.Items.AddRange(new BaseLayoutItem[] {
			this.layoutControlItem15,
			this.layoutControlItem14,
			this.layoutControlItem17,
			this.layoutControlItem18});
		this.layoutControlGroup2.Location = new System.Drawing.Point(0, 378);
		this.layoutControlGroup2.Name = "layoutControlGroup2";
		this.layoutControlGroup2.Size = new System.Drawing.Size(435, 109);
		this.layoutControlGroup2.Spacing = new DevExpress.XtraLayout.Utils.Padding(8, 8, 8, 8);
		resources.ApplyResources(this.layoutControlGroup2, "layoutControlGroup2");
		// 
		// layoutControlItem15
		// 
		this.layoutControlItem15.Control = this.ActivateButton;
		this.layoutControlItem15.Location = new System.Drawing.Point(277, 0);
		this.layoutControlItem15.Name = "layoutControlItem15";
		this.layoutControlItem15.Size = new System.Drawing.Size(122, 26);
		this.layoutControlItem15.TextVisible = false;
		// 
		// layoutControlItem14
		// 
		this.layoutControlItem14.Control = this.ActivationKeyTextEdit;
		this.layoutControlItem14.Location = new System.Drawing.Point(0, 0);
		this.layoutControlItem14.Name = "layoutControlItem14";
		this.layoutControlItem14.Size = new System.Drawing.Size(277, 26);
		resources.ApplyResources(this.layoutControlItem14, "layoutControlItem14");
		this.layoutControlItem14.TextAlignMode = TextAlignModeItem.AutoSize;
		this.layoutControlItem14.TextSize = new System.Drawing.Size(73, 13);
		this.layoutControlItem14.TextToControlDistance = 5;
		// 
		// layoutControlItem17
		// 
		this.layoutControlItem17.Control = this.NodeLockedHostIdsTextEdit;
		this.layoutControlItem17.Location = new System.Drawing.Point(0, 26);
		this.layoutControlItem17.Name = "layoutControlItem17";
		this.layoutControlItem17.Size = new System.Drawing.Size(373, 26);
		resources.ApplyResources(this.layoutControlItem17, "layoutControlItem17");
		this.layoutControlItem17.TextAlignMode = TextAlignModeItem.AutoSize;
		this.layoutControlItem17.TextSize = new System.Drawing.Size(41, 13);
		this.layoutControlItem17.TextToControlDistance = 5;
		// 
		// layoutControlItem18
		// 
		this.layoutControlItem18.Control = this.CopyHostIdsToClipboardButton;
		this.layoutControlItem18.Location = new System.Drawing.Point(373, 26);
		this.layoutControlItem18.Name = "layoutControlItem18";
		this.layoutControlItem18.OptionsToolTip.ToolTip = resources.GetString("resource.ToolTip");
		this.layoutControlItem18.Size = new System.Drawing.Size(26, 26);
		this.layoutControlItem18.TextVisible = false;
		// 
		// layoutControlItem16
		// 
		this.layoutControlItem16.Control = this.labelControl1;
		this.layoutControlItem16.Location = new System.Drawing.Point(0, 348);
		this.layoutControlItem16.Name = "layoutControlItem16";
		this.layoutControlItem16.Size = new System.Drawing.Size(435, 30);
		this.layoutControlItem16.TextVisible = false;
		// 
		// layoutControlItem1
		// 
		this.layoutControlItem1.Control = this.ServerStatusTextEdit;
		resources.ApplyResources(this.layoutControlItem1, "layoutControlItem1");
		this.layoutControlItem1.Location = new System.Drawing.Point(0, 45);
		this.layoutControlItem1.Name = "layoutControlItem1";
		this.layoutControlItem1.Size = new System.Drawing.Size(294, 26);
		this.layoutControlItem1.TextAlignMode = TextAlignModeItem.AutoSize;
		this.layoutControlItem1.TextSize = new System.Drawing.Size(70, 13);
		this.layoutControlItem1.TextToControlDistance = 5;
		// 
		// layoutControlItem9
		// 
		this.layoutControlItem9.Control = this.ChangeServerSettingsButton;
		resources.ApplyResources(this.layoutControlItem9, "layoutControlItem9");
		this.layoutControlItem9.Location = new System.Drawing.Point(294, 45);
		this.layoutControlItem9.Name = "layoutControlItem9";
		this.layoutControlItem9.Size = new System.Drawing.Size(125, 26);
		this.layoutControlItem9.TextVisible = false;
		// 
		// emptySpaceItem3
		// 
		this.emptySpaceItem3.Location = new System.Drawing.Point(0, 24);
		this.emptySpaceItem3.Name = "emptySpaceItem3";
		this.emptySpaceItem3.Size = new System.Drawing.Size(435, 21);
		// 
		// emptySpaceItem5
		// 
		this.emptySpaceItem5.Location = new System.Drawing.Point(419, 45);
		this.emptySpaceItem5.Name = "emptySpaceItem5";
		this.emptySpaceItem5.Size = new System.Drawing.Size(16, 26);
		// 
		// authenticateThread
		// 
		this.authenticateThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.authenticateThread_DoWork);
		this.authenticateThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.authenticateThread_RunWorkerCompleted);
		// 
		// LicenseManagementForm
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = this.CloseButton;
		this.Controls.Add(this.layoutControl1);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.IconOptions.ShowIcon = false;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "RepriseLicenseManagementMainForm";
		this.ShowInTaskbar = false;
		((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
		this.layoutControl1.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.NodeLockedHostIdsTextEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.RoamingDaysSpinEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.ServerStatusTextEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.RequestSpecificLicenseComboBoxEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.LicenseStatusTextEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.ActivationKeyTextEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.ReturnRoamGroup)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.AcquireRoamGroup)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem10)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem11)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem12)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem13)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup2)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem15)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem14)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem17)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem18)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem16)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).EndInit();
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Carries the outcome of Authenticate from the worker thread to RunWorkerCompleted.
	/// ErrorMessage is shown only when Authenticated is false.
	/// </summary>
	private class AuthenticationResult {
		public bool Authenticated;
		public string ErrorMessage;
	}
}
