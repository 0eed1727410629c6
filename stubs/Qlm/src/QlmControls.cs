// Stand-in for QlmControls, the licence wizard of the QlmControls / QlmLicenseLib product, which
// no registry serves. The wizard shows a key box and Activate and Try buttons; it refuses every
// key and every trial, so it never reports an activation or a trial.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QlmControls
{
   public class ActivateEventArgs : EventArgs
   {
      public string activationKey;
   }

   public class DeactivateEventArgs : EventArgs
   {
      public string activationKey;
   }

   /// <summary>
   /// The wizard's page: enter a key, then Activate or Try; both are always refused.
   /// </summary>
   public class QlmWizardControl : UserControl
   {
      public delegate void QlmActivateHandler( object sender, ActivateEventArgs e );
      public delegate void QlmDeactivateHandler( object sender, DeactivateEventArgs e );
      public delegate void QlmTryHandler();

      public enum EShowButton
      {
         Hidden,
         VisibleDisabled,
         VisibleEnabled
      }

      private readonly Label message;
      private readonly TextBox keyBox;
      private readonly Button tryButton;

      public QlmWizardControl()
      {
         var prompt = new Label { Text = "Activation key:", AutoSize = true, Location = new Point( 12, 16 ) };
         keyBox = new TextBox { Location = new Point( 12, 40 ), Width = 360 };
         var activate = new Button { Text = "Activate", Location = new Point( 12, 76 ), AutoSize = true };
         tryButton = new Button { Text = "Try", Location = new Point( 110, 76 ), AutoSize = true, Visible = false };
         message = new Label { AutoSize = false, Location = new Point( 12, 116 ), Size = new Size( 360, 60 ) };
         activate.Click += ( sender, e ) => message.Text = "The key was refused: no key can be activated here.";
         tryButton.Click += ( sender, e ) => message.Text = "No trial licence is available here.";
         Controls.AddRange( new Control[] { prompt, keyBox, activate, tryButton, message } );
         Size = new Size( 390, 190 );
      }

      /// <summary>Raised for an accepted key; no key is accepted, so it is never raised.</summary>
      public event QlmActivateHandler QlmActivate;
      /// <summary>Raised when a licence is given back; there is none, so it is never raised.</summary>
      public event QlmDeactivateHandler QlmDeactivate;
      /// <summary>Raised when a trial is granted; none is, so it is never raised.</summary>
      public event QlmTryHandler QlmTry;

      public EShowButton QlmTryButtonVisibility { get; set; }
      public bool QlmShowFloatingLicensePage { get; set; }
      public bool QlmShowWelcomePage { get; set; } = true;

      public string QlmActivationKey
      {
         get { return keyBox.Text; }
         set { keyBox.Text = value; }
      }

      /// <summary>
      /// Applies the settings made after construction (the Try button's visibility).
      /// </summary>
      public void PostInitialize()
      {
         tryButton.Visible = QlmTryButtonVisibility != EShowButton.Hidden;
         tryButton.Enabled = QlmTryButtonVisibility == EShowButton.VisibleEnabled;
      }
   }
}

namespace QlmControls.v10
{
   /// <summary>
   /// The licence wizard window holding the wizard control.
   /// </summary>
   public class QlmLicenseWizard : Form
   {
      public QlmWizardControl qlmWizardControl;

      public QlmLicenseWizard()
      {
         Text = "License";
         qlmWizardControl = new QlmWizardControl { Dock = DockStyle.Fill };
         Controls.Add( qlmWizardControl );
         ClientSize = qlmWizardControl.Size;
      }

      /// <summary>
      /// Reads the wizard's settings file; true when it exists (the settings only shape the
      /// wizard, they license nothing).
      /// </summary>
      public bool LoadSettings( string settingsFile, out string errorMessage )
      {
         if( string.IsNullOrEmpty( settingsFile ) || !System.IO.File.Exists( settingsFile ) )
         {
            errorMessage = "The licence wizard settings file was not found: " + settingsFile;
            return false;
         }
         errorMessage = null;
         return true;
      }
   }
}
