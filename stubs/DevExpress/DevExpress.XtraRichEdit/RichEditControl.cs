// Stand-in for DevExpress XtraRichEdit: RichEditControl (a rich text editor, here the WinForms RichTextBox) with the
// service container its parts register in, and SyntaxEditor, the code editor built on it.
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace DevExpress.XtraRichEdit
{
    public class RichEditControl : RichTextBox, IServiceContainer
    {
        private readonly ServiceContainer services = new ServiceContainer();

        public void AddService(Type serviceType, object serviceInstance) => services.AddService(serviceType, serviceInstance);

        public void AddService(Type serviceType, object serviceInstance, bool promote) => services.AddService(serviceType, serviceInstance, promote);

        public void AddService(Type serviceType, ServiceCreatorCallback callback) => services.AddService(serviceType, callback);

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote) => services.AddService(serviceType, callback, promote);

        public void RemoveService(Type serviceType) => services.RemoveService(serviceType);

        public void RemoveService(Type serviceType, bool promote) => services.RemoveService(serviceType, promote);

        public void ReplaceService<T>(T service) where T : class
        {
            services.RemoveService(typeof(T));
            services.AddService(typeof(T), service);
        }

        public new object GetService(Type serviceType) => services.GetService(serviceType) ?? base.GetService(serviceType);

        public T GetService<T>() where T : class => GetService(typeof(T)) as T;
    }

    public class SyntaxEditor : RichEditControl
    {
        public SyntaxEditor()
        {
            AcceptsTab = true;
            WordWrap = false;
            Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f);
        }
    }
}

namespace DevExpress.XtraRichEdit.Services
{
    public interface ISyntaxHighlightService
    {
        void Execute();

        void ForceExecute();
    }
}

namespace DevExpress.XtraRichEdit.Design
{
    /// <summary>The font size box of a rich text editor's ribbon.</summary>
    public class RepositoryItemRichEditFontSizeEdit : DevExpress.XtraEditors.Repository.RepositoryItemComboBox
    {
        public RepositoryItemRichEditFontSizeEdit()
        {
            foreach (var size in new[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 })
                Items.Add(size);
        }

        public RichEditControl Control { get; set; }
    }
}

namespace DevExpress.XtraRichEdit.Forms.Design
{
    /// <summary>The border line style box of a rich text editor's table ribbon.</summary>
    public class RepositoryItemBorderLineStyle : DevExpress.XtraEditors.Repository.RepositoryItemComboBox
    {
        public RichEditControl Control { get; set; }
    }

    /// <summary>The border line weight box of a rich text editor's table ribbon.</summary>
    public class RepositoryItemBorderLineWeight : DevExpress.XtraEditors.Repository.RepositoryItemComboBox
    {
        public RichEditControl Control { get; set; }
    }

    /// <summary>The outline weight box of a rich text editor's picture ribbon.</summary>
    public class RepositoryItemFloatingObjectOutlineWeight : DevExpress.XtraEditors.Repository.RepositoryItemComboBox
    {
        public RichEditControl Control { get; set; }
    }
}
