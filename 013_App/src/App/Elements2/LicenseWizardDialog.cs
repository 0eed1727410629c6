/*
 * Runs a modal license wizard for the host and reports two outcomes: whether an activation key was
 * accepted, and whether the user closed the wizard through its try button. ShowForm builds the
 * wizard while a progress notification is showing, wires the wizard's activate, deactivate and try
 * events to a private ActivationState object, and shows the dialog only if the wizard's settings
 * load. If loading fails, any error text is shown in a message box instead. ActivationState holds
 * the host, the callback and the flags that the event handlers write while the dialog is open, and
 * ShowForm reads those flags after ShowDialog returns.
 */
namespace App.Elements2
{
    using global::System;
    using global::System.Windows.Forms;
    using App.Interop;
    using Presentation;
    using QlmControls;
    using QlmControls.v10;
    using Timeline;

    internal class LicenseWizardDialog : IHostContext.ILicenseDialog
    {
        public bool ShowForm(IHostContext provider, string forceActivationKey, out bool activationKeySubmitted, Action<string> activationKeyAcquired)
        {
            // The state object is created before the wizard so that the event handlers below can
            // be bound to its methods; its wizard field is filled in afterwards.
            ActivationState licenseAgreement = new ActivationState
            {
                owner = provider,
                activatedCallback = activationKeyAcquired,
                isActivated = false,
                wizard = null,
                closeRequested = false,
            };

            // The out parameter is assigned up front so that it is set on every return path,
            // including the failed-load path that returns false.
            activationKeySubmitted = false;

            string errorMessage;

            // The notification is disposed at the end of this using block, before ShowDialog, so
            // it only covers building the wizard and loading its settings.
            using (IProgressReporter pd = DialogHost.GetOwner().CreateProgressNotification())
            {
                pd.OnProgress(LicenseMessages.GetLicenseWizardLoadingMessage(), -1);

                licenseAgreement.wizard = new QlmLicenseWizard();

                licenseAgreement.wizard.StartPosition = FormStartPosition.CenterParent;

                licenseAgreement.wizard.qlmWizardControl.QlmActivate += new QlmWizardControl.QlmActivateHandler(licenseAgreement.OnWizardActivate);
                licenseAgreement.wizard.qlmWizardControl.QlmDeactivate += new QlmWizardControl.QlmDeactivateHandler(licenseAgreement.OnWizardDeactivate);

                // LoadSettings sets errorMessage whatever the outcome. On failure the wizard is
                // set to null, which sends ShowForm to the error branch after this block.
                if (licenseAgreement.wizard.LoadSettings(provider.l(), out errorMessage))
                {
                    licenseAgreement.wizard.qlmWizardControl.QlmTryButtonVisibility = QlmWizardControl.EShowButton.VisibleEnabled;

                    // The try button closes the wizard through RequestClose, and the flag that
                    // RequestClose sets becomes ShowForm's return value.
                    licenseAgreement.wizard.qlmWizardControl.QlmTry += new QlmWizardControl.QlmTryHandler(licenseAgreement.RequestClose);

                    licenseAgreement.wizard.qlmWizardControl.QlmShowFloatingLicensePage = false;

                    // A supplied key is pre-filled and the welcome page is skipped; a null key
                    // keeps the normal page flow.
                    if (forceActivationKey != null)
                    {
                        licenseAgreement.wizard.qlmWizardControl.QlmActivationKey = forceActivationKey;
                        licenseAgreement.wizard.qlmWizardControl.QlmShowWelcomePage = false;
                    }

                    // This is called only after every wizard option above has been set.
                    licenseAgreement.wizard.qlmWizardControl.PostInitialize();
                }
                else
                {
                    licenseAgreement.wizard = null;
                }
            }

            if (licenseAgreement.wizard != null)
            {
                // This blocks until the wizard closes. The owner is the first open form, so at
                // least one form must already be open here.
                licenseAgreement.wizard.ShowDialog(Application.OpenForms[0]);

                activationKeySubmitted = licenseAgreement.isActivated;

                // The result is true only if the try button closed the wizard; closing it any
                // other way returns false.
                return licenseAgreement.closeRequested;
            }

            // A null or blank error message closes silently with no box shown.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                MessageBox.Show(errorMessage);
            }

            return false;
        }

        private sealed class ActivationState
        {
            public IHostContext owner;
            public Action<string> activatedCallback;

            public bool isActivated;
            public bool closeRequested;
            public QlmLicenseWizard wizard;

            /// <summary>
            /// The submitted key is passed to owner.d while a long-operation notice is showing. For
            /// the two result values checked below, an information message is shown and the method
            /// returns early, which leaves isActivated false and skips the callback. Any other
            /// result invokes the callback with the key and marks the state as activated.
            /// </summary>
            internal void OnWizardActivate(object sender, ActivateEventArgs e)
            {
                using (DialogHost.GetOwner().NotifyInLongOperation())
                {
                    ActivationResults.ActivationResult result = owner.d(e.activationKey);

                    if (result == ActivationResults.ActivationResult.Success)
                    {
                        DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetDorvetecLicensingTitle(), null, LicenseMessages.GetInvalidAuthenticationKeyUseRepriseMessage(), null);
                        return;
                    }
                    else if (result == ActivationResults.ActivationResult.Fhb)
                    {
                        DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetDorvetecLicensingTitle(), null, LicenseMessages.GetInvalidAuthenticationKeyServerFloatingMessage(), null);
                        return;
                    }
                }

                // The callback is optional; a null callback is skipped.
                activatedCallback?.Invoke(e.activationKey);

                this.isActivated = true;
            }
            internal void OnWizardDeactivate(object sender, DeactivateEventArgs e)
            {
                this.isActivated = true;
            }

            /// <summary>
            /// The flag is set before Close, so it is already true by the time ShowDialog returns
            /// in ShowForm.
            /// </summary>
            internal void RequestClose()
            {
                this.closeRequested = true;
                this.wizard.Close();
            }
        }
    }
}
