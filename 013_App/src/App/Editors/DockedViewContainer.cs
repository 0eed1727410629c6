/*
 * Hosts a DevExpress tabbed document manager inside a user control and keeps its floating document
 * windows in step with the control's visibility. On each idle pass and on each visibility change,
 * it walks up the parent chain and shows or hides every floating form, consulting the optional
 * DocumentFilter. It also trims the tab context menu and follows the default skin's control color.
 * Callers can add tab header buttons, and each button's click is routed back through its tag. The
 * static event subscriptions made in the constructor are removed when components are disposed.
 */
using App.Dashboards;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraBars.Docking2010.Views.Tabbed;
using DevExpress.XtraTab.Buttons;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace App.Editors
{
	internal class DockedViewContainer : DevExpress.XtraEditors.XtraUserControl
	{
		private IContainer components;
		public DevExpress.XtraBars.Docking2010.DocumentManager documentManager;
		private TabbedView tabbedView;
		public DockedViewContainer()
		{
			InitializeComponent();
			if (components == null) {
				components = new Container();
			}
			// The notifier sits in components, so disposing this control disposes it. Its callback
			// detaches the static Application.Idle and StyleChanged handlers, which would
			// otherwise keep this control reachable.
			components.Add(new DisposeNotifier(windowEventWrapper_wrapper));
			Application.Idle += OnIdle;

			if (!DesignMode) {
				UserLookAndFeel.Default.StyleChanged += OnCurrentLookAndFeelStyleChanged;
				// Called once directly so the background matches the current skin before any style
				// change occurs.
				OnCurrentLookAndFeelStyleChanged(this, EventArgs.Empty);
			}
		}
		public void SetMenuManager(object sender)
		{
			var manager = sender as IDXMenuManager;
			if (manager != null) {
				documentManager.MenuManager = manager;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool TabHeaderVisible {
			set {
				tabbedView.DocumentGroupProperties.ShowTabHeader = value;
			}
			get {
				return tabbedView.DocumentGroupProperties.ShowTabHeader;
			}
		}
		protected override void Select(bool directed, bool forward)
		{
			// Focus goes to the active document's control when there is one, so selecting the
			// container lands inside the document.
			if (documentManager.View != null && documentManager.View.ActiveDocument != null)
				documentManager.View.ActiveDocument.Control.Select();
			else
				base.Select(directed, forward);
		}
		private void windowEventWrapper_wrapper(bool disposing)
		{
			if (disposing) {
				Application.Idle -= OnIdle;
				UserLookAndFeel.Default.StyleChanged -= OnCurrentLookAndFeelStyleChanged;
			}
		}
		void OnIdle(object sender, EventArgs e)
		{
			SetFloatingWindowVisibility(IsParentVisible());
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			SetFloatingWindowVisibility(IsParentVisible());
			base.OnVisibleChanged(e);
		}
		bool IsParentVisible()
		{
			// Returns true only if this control and every ancestor are Visible, so a hidden form
			// anywhere up the chain yields false.
			for (var current = this as Control; current != null; current = current.Parent) {
				if (!current.Visible) {
					return false;
				}
			}
			return true;
		}
		void SetFloatingWindowVisibility(bool isParentVisible)
		{
			if (documentManager.View != null) {
				foreach (var document in documentManager.View.FloatDocuments) {
					if (document.Form != null) {
						// A missing filter gives null, which counts as visible. With the parent
						// visible, a filter returning false hides the form, while true or no
						// filter shows it. A hidden parent hides every floating form.
						var windowVisible = DocumentFilter?.Invoke(document);
						if (isParentVisible) {
							if (windowVisible != false) {
								document.Form.Show();
								continue;
							}
						}
						document.Form.Hide();
					}
				}
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal Func<BaseDocument, bool> DocumentFilter { private get; set; }
		void OnCurrentLookAndFeelStyleChanged(object sender, EventArgs e)
		{
			Color color = CommonSkins.GetSkin(UserLookAndFeel.Default).Colors.GetColor(CommonColors.Control);
			this.BackColor = color;
		}
		void CustomizeMenuActions(object sender, PopupMenuShowingEventArgs args)
		{
			args.Menu.Remove(BaseViewControllerCommand.ShowWindowsDialog);
			args.Menu.Remove(BaseViewControllerCommand.Close);
			args.Menu.Remove(BaseViewControllerCommand.CloseAll);
			args.Menu.Remove(BaseViewControllerCommand.CloseAllButThis);
			// After the removals, the first remaining item may still begin a group, which would
			// draw a leading separator.
			if (args.Menu.Items.Count > 0 && args.Menu.Items[0].BeginGroup) {
				args.Menu.Items[0].BeginGroup = false;
			}
		}
		public void AddHeaderButton(Dorvetec.Subdermal.DorvetecCommand dorvetecCommand, DevExpress.XtraEditors.Controls.ButtonPredefines button, Action<Dorvetec.Subdermal.DorvetecCommand, Point, CustomHeaderButtonEventArgs> clicked)
		{
			var options = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions() { ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.LeftCenter };

			// The command and callback travel in the button Tag so CustomButtonClick can recover
			// them without a lookup table.
			var tag = new Tuple<Dorvetec.Subdermal.DorvetecCommand, Action<Dorvetec.Subdermal.DorvetecCommand, Point, CustomHeaderButtonEventArgs>>(dorvetecCommand, clicked);
			var customHeaderButton = new CustomHeaderButton(button, null, 0, true, true, options, null, null, tag, null);
			tabbedView.DocumentGroupProperties.CustomHeaderButtons.Add(customHeaderButton);
			CommandHost?.GetCommands().A(dorvetecCommand).A().A(customHeaderButton);
		}
		void CustomButtonClick(object sender, CustomHeaderButtonEventArgs e)
		{
			// Buttons whose Tag is not this tuple type are ignored.
			if (((DevExpress.XtraEditors.Controls.EditorButton)e.Button).Tag is Tuple<Dorvetec.Subdermal.DorvetecCommand, Action<Dorvetec.Subdermal.DorvetecCommand, Point, CustomHeaderButtonEventArgs>> tag) {
				var pt = Control.MousePosition;
				tag.Item2(tag.Item1, pt, e);
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal global::Commands.CommandManager CommandHost { private get; set; }
		protected override void Dispose(bool disposing)
		{
			// Disposing components also disposes the document manager, the tabbed view and the
			// dispose notifier.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Creates the manager and view inside components and attaches the manager to this control,
		/// with tab closing turned off for documents.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new Container();
			this.documentManager = new DevExpress.XtraBars.Docking2010.DocumentManager(components);
			this.tabbedView = new TabbedView(components);
			((ISupportInitialize)(this.documentManager)).BeginInit();
			((ISupportInitialize)(this.tabbedView)).BeginInit();
			this.SuspendLayout();

			// DocumentManager
			this.documentManager.ContainerControl = this;
			this.documentManager.View = this.tabbedView;
			this.documentManager.ViewCollection.AddRange(new BaseView[] { this.tabbedView });

			// TabbedView
			this.tabbedView.DocumentGroupProperties.CloseTabOnMiddleClick = DevExpress.XtraTabbedMdi.CloseTabOnMiddleClick.OnMouseUp;
			this.tabbedView.DocumentProperties.AllowClose = false;
			this.tabbedView.DocumentSelectorProperties.ShowPreview = false;
			this.tabbedView.CustomHeaderButtonClick += new CustomHeaderButtonEventHandler(this.CustomButtonClick);
			this.tabbedView.PopupMenuShowing += new PopupMenuShowingEventHandler(this.CustomizeMenuActions);

			// TabControlViewContainer
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "TabControlViewContainer";
			this.Size = new Size(491, 475);
			((ISupportInitialize)(this.documentManager)).EndInit();
			((ISupportInitialize)(this.tabbedView)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
