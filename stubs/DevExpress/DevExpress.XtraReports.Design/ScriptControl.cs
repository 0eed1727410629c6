// Stand-in for the report designer's script editor pane (DevExpress.XtraReports.Design.ScriptControl) and its text
// editor (SyntaxEditor): the stand-in designer edits no scripts; the editor holds the services it was given.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.XtraReports.Design
{
    public class ScriptControl : UserControl
    {
        private SyntaxEditor syntaxEditor = new SyntaxEditor();
    }

    public class SyntaxEditor : TextBox
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void RemoveService(Type serviceType)
        {
            services.Remove(serviceType);
        }
    }
}
