/*
 * Hosts views as documents of a document manager inside a DockedViewContainer. AddControl only
 * registers a document under a placeholder control name and records the control. The real content
 * is supplied later, when the view raises QueryControl for that document, by wrapping the control
 * in a NotificationBarHost. Two dictionaries map each control to its document and back, and must
 * stay in step: AddControl fills both and RemoveControl clears both. The other public calls look
 * the document up by control and pass it on to the view or its controller.
 */
namespace App.ChartHosting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using App.Dashboards;
    using App.Editors;
    using App.Resources;
    using DevExpress.XtraBars.Docking2010.Views;
    using Engine;

    class DocumentHost : IDockPanelHost
    {
        private readonly DockedViewContainer container;
        private readonly ExportSettings settings;

        /// <summary>
        /// Kept in both directions because QueryControl arrives with a document and needs its
        /// control, while the public calls arrive with a control and need its document.
        /// </summary>
        private readonly Dictionary<Control, BaseDocument> documentsByControl = new();
        private readonly Dictionary<BaseDocument, Control> controlsByDocument = new();

        public DocumentHost(DockedViewContainer container, ExportSettings settings)
        {
            this.container = container;
            this.settings = settings;

            this.container.documentManager.View.DocumentActivated += OnDocumentActivated;
            this.container.documentManager.View.QueryControl += OnQueryControl;
            this.container.VisibleChanged += OnVisibleChanged;
        }

        /// <summary>
        /// Each time the container becomes visible its width is raised by one and set back, causing
        /// two size changes while the final width stays the same.
        /// </summary>
        private void OnVisibleChanged(object sender, EventArgs e)
        {
            if (this.container.Visible)
            {
                this.container.Width += 1;
                this.container.Width -= 1;
            }
        }

        private void OnDocumentActivated(object sender, DocumentEventArgs e)
        {
        }

        /// <summary>
        /// Returns null for a control that AddControl never registered or RemoveControl already
        /// removed.
        /// </summary>
        private BaseDocument FindDocument(Control control)
        {
            BaseDocument document = null;
            if (this.documentsByControl.TryGetValue(control, out document))
            {
                return document;
            }
            return null;
        }

        public Control Control
        {
            get { return container; }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate bracket the changes to the view. The document gets a
        /// placeholder name rather than the control, whose wrapper is built in OnQueryControl.
        /// Adding the same control twice overwrites its entry in documentsByControl but leaves the
        /// earlier document in controlsByDocument.
        /// </summary>
        public void AddControl(Control control, string title, Image largeImage, Image smallImage, string hint)
        {
            this.container.documentManager.View.BeginUpdate();
            var doc = this.container.documentManager.View.AddDocument(title, "emptyControl");
            this.documentsByControl[control] = doc;
            this.controlsByDocument[doc] = control;
            doc.Caption = title;
            // With a DPI ratio other than 1, the large image is drawn at the scaled size of the
            // small one; at ratio 1 the small image is used unchanged.
            doc.Image = ImageScaler.Scale(smallImage, largeImage);
            this.container.documentManager.View.EndUpdate();
        }

        /// <summary>
        /// Documents not created by AddControl get no answer here. A registered control is wrapped
        /// in a new NotificationBarHost on each query, with a notification built from settings.Hsb
        /// and the authentication kind converted from settings.f().
        /// </summary>
        private void OnQueryControl(object sender, QueryControlEventArgs e)
        {
            Control control = null;
            if (this.controlsByDocument.TryGetValue(e.Document, out control))
            {
                NotificationBarHost notificationHost = new NotificationBarHost();
                notificationHost.ShowNotification(this.settings.Hsb, AuthTypeConverter.ToAuthenticationKind(this.settings.f()), AuthTypeConverter.IsDisabled());
                notificationHost.SetContent(control);
                BaseDocument document = e.Document;
                // The lambda captures the document and reads settings.Hsb only when evaluated, so
                // it follows later changes to either; it is true only when Hsb is set and the
                // document floats.
                notificationHost.VisibilityCondition = () => this.settings.Hsb != null && document.IsFloating;
                e.Control = notificationHost;

                // BeginInvoke defers the selection until after this handler has returned the
                // wrapper, and it needs a window handle; without a handle the control is not
                // selected.
                if (this.container.IsHandleCreated)
                {
                    this.container.BeginInvoke(new MethodInvoker(() => control.Select()));
                }
            }
        }

        public void ShowControl(Control control)
        {
            BaseDocument document = this.FindDocument(control);
            this.container.documentManager.View.Controller.Activate(document);
        }

        /// <summary>
        /// A registered control's document is removed from the view and from both maps; an
        /// unregistered control is passed to RemoveDocument instead. The control's key is removed
        /// in either case, which does nothing when it is absent.
        /// </summary>
        public void RemoveControl(Control control)
        {
            BaseDocument document = null;
            if (this.documentsByControl.TryGetValue(control, out document))
            {
                this.container.documentManager.View.Documents.Remove(document);
                this.controlsByDocument.Remove(document);
            }
            else
            {
                this.container.documentManager.View.RemoveDocument(control);
            }
            this.documentsByControl.Remove(control);
        }

        public void SetControlTitle(Control control, string title)
        {
            BaseDocument document = this.FindDocument(control);
            if (document != null)
            {
                document.Caption = title;
            }
        }

        /// <summary>
        /// Nothing happens when no document is active.
        /// </summary>
        public void FocusActiveControl()
        {
            if (this.container.documentManager.View.ActiveDocument != null)
            {
                this.container.documentManager.View.ActiveDocument.Control.Select();
            }
        }
    }
}
