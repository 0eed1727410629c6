// Stand-in for DevExpress XtraEditors.DXErrorProvider: DXErrorProvider, the error icons beside editors (an
// ErrorProvider, with the error kinds).
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical, User1, User2, User3, User4, User5, User6, User7, User8, User9 }

    public class DXErrorProvider : ErrorProvider
    {
        public DXErrorProvider() { }

        public DXErrorProvider(IContainer container) : base(container) { }

        public void SetError(Control control, string errorText, ErrorType errorType) => SetError(control, errorType == ErrorType.None ? string.Empty : errorText);

        public bool HasErrors { get; private set; }

        public new void SetError(Control control, string value)
        {
            base.SetError(control, value);
            HasErrors = !string.IsNullOrEmpty(value) || HasErrors;
        }

        public void ClearErrors()
        {
            Clear();
            HasErrors = false;
        }
    }
}
