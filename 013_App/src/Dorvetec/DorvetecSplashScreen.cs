using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using App.Resources;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraSplashScreen;

namespace Dorvetec
{
  /// <summary>
  /// Customized splashscreen class to add project specific information
  /// </summary>
  public class DorvetecSplashScreen : SplashScreen
  {
    private System.ComponentModel.IContainer components;
    private MarqueeProgressBarControl marqueeProgressBarControl1;
    private LabelControl copyrightLabel;
    private LabelControl infoLabel;
    private LabelControl versionLabel;
    private DefaultLookAndFeel defaultLookAndFeel1;
    private LabelControl platformLabel;
    private LabelControl patentLabel;

    /// <summary>
    /// Dorvetec splash screen constructor
    /// </summary>
    public DorvetecSplashScreen()
    {
      InitializeComponent();
      this.copyrightLabel.Text = this.AssemblyCopyright;
      this.versionLabel.Text = this.AssemblyVersion;
      this.platformLabel.Text = this.AssemblyPlatform;
    }

    #region Splash screen properties

    /// <summary>
    /// Assembly copyright information
    /// </summary>
    public string AssemblyCopyright
    {
      get
      {
        Attribute[] attributes = Attribute.GetCustomAttributes(this.GetType().Assembly, typeof(AssemblyCopyrightAttribute), false);
        if (attributes.Length == 0)
        {
          return string.Empty;
        }
        return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
      }
    }

    /// <summary>
    /// The current version of the assembly
    /// </summary>
    public string AssemblyVersion
    {
      get
      {
        // ToString(3) keeps major, minor and build, so version 4.2.1017.0 shows as "Version
        // 4.2.1017".
        return string.Format("Version {0}", this.GetType().Assembly.GetName().Version.ToString(3));
      }
    }

    /// <summary>
    /// The bitness of the running process
    /// </summary>
    public string AssemblyPlatform
    {
      get
      {
        // Reports the process rather than the system, so a 32-bit process on a 64-bit system shows
        // "32 bit".
        return string.Format("{0} bit", Environment.Is64BitProcess ? "64" : "32");
      }
    }

    #endregion


    /// <summary>
    /// SplashScreen command enumeration
    /// </summary>
    public enum DorvetecSplashScreenCommand
    {
      /// <summary>
      /// Sets the information text
      /// </summary>
      SetInfo = 0
    }


    /// <summary>
    /// Splash screen remote commands implementation
    /// </summary>
    public override void ProcessCommand(Enum cmd, object arg)
    {
      // SetInfo replaces the status text with the string form of arg, and the command is then
      // passed on to the base class in every case.
      if ((DorvetecSplashScreenCommand)cmd == DorvetecSplashScreenCommand.SetInfo)
        this.infoLabel.Text = arg.ToString();
      base.ProcessCommand(cmd, arg);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The labels and bar are anchored to the bottom edge, so they keep their place over the splash
    /// image, which comes from ImageResources.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.marqueeProgressBarControl1 = new MarqueeProgressBarControl();
      this.copyrightLabel = new LabelControl();
      this.infoLabel = new LabelControl();
      this.versionLabel = new LabelControl();
      this.defaultLookAndFeel1 = new DefaultLookAndFeel(this.components);
      this.platformLabel = new LabelControl();
      this.patentLabel = new LabelControl();
      ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl1.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // marqueeProgressBarControl1
      // 
      this.marqueeProgressBarControl1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.marqueeProgressBarControl1.EditValue = 0;
      this.marqueeProgressBarControl1.Location = new Point(32, 232);
      this.marqueeProgressBarControl1.Name = "marqueeProgressBarControl1";
      this.marqueeProgressBarControl1.Properties.Appearance.BackColor = Color.Transparent;
      this.marqueeProgressBarControl1.Properties.BorderStyle = BorderStyles.UltraFlat;
      this.marqueeProgressBarControl1.Size = new Size(449, 3);
      this.marqueeProgressBarControl1.TabIndex = 5;
      // 
      // copyrightLabel
      // 
      this.copyrightLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.copyrightLabel.AutoSizeMode = LabelAutoSizeMode.Horizontal;
      this.copyrightLabel.BorderStyle = BorderStyles.NoBorder;
      this.copyrightLabel.Location = new Point(16, 243);
      this.copyrightLabel.Name = "copyrightLabel";
      this.copyrightLabel.Size = new Size(270, 13);
      this.copyrightLabel.TabIndex = 6;
      this.copyrightLabel.Text = "Copyright © 2006-2019, Dorvetec LLC. All Rights Reserved.";
      // 
      // infoLabel
      // 
      this.infoLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.infoLabel.Location = new Point(17, 210);
      this.infoLabel.Name = "infoLabel";
      this.infoLabel.Size = new Size(50, 13);
      this.infoLabel.TabIndex = 7;
      this.infoLabel.Text = "Starting...";
      // 
      // versionLabel
      // 
      this.versionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.versionLabel.Appearance.Options.UseTextOptions = true;
      this.versionLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
      this.versionLabel.AutoSizeMode = LabelAutoSizeMode.None;
      this.versionLabel.BorderStyle = BorderStyles.NoBorder;
      this.versionLabel.Location = new Point(341, 243);
      this.versionLabel.Name = "versionLabel";
      this.versionLabel.Size = new Size(159, 13);
      this.versionLabel.TabIndex = 10;
      this.versionLabel.Text = "Version 0.000.12345.67890";
      // 
      // defaultLookAndFeel1
      // 
      this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2016 Dark";
      // 
      // platformLabel
      // 
      this.platformLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.platformLabel.Appearance.Options.UseTextOptions = true;
      this.platformLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
      this.platformLabel.AutoSizeMode = LabelAutoSizeMode.None;
      this.platformLabel.BorderStyle = BorderStyles.NoBorder;
      this.platformLabel.Location = new Point(341, 261);
      this.platformLabel.Name = "platformLabel";
      this.platformLabel.Size = new Size(159, 13);
      this.platformLabel.TabIndex = 12;
      this.platformLabel.Text = "16 bit";
      // 
      // patentLabel
      // 
      this.patentLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.patentLabel.BorderStyle = BorderStyles.NoBorder;
      this.patentLabel.Location = new Point(16, 261);
      this.patentLabel.Name = "patentLabel";
      this.patentLabel.Size = new Size(263, 13);
      this.patentLabel.TabIndex = 13;
      this.patentLabel.Text = "Protected under patents US 8,156,468; US 8,682,707 ";
      // 
      // DorvetecSplashScreen
      // 
      this.AllowControlsInImageMode = true;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(516, 288);
      this.Controls.Add(this.patentLabel);
      this.Controls.Add(this.platformLabel);
      this.Controls.Add(this.versionLabel);
      this.Controls.Add(this.infoLabel);
      this.Controls.Add(this.copyrightLabel);
      this.Controls.Add(this.marqueeProgressBarControl1);
      this.Name = "DorvetecSplashScreen";
      this.ShowMode = DevExpress.XtraSplashScreen.ShowMode.Image;
      this.SplashImageOptions.Image = ImageResources.DorvetecSplashLogo();
      this.Text = "Form1";
      ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl1.Properties)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

  }
}
