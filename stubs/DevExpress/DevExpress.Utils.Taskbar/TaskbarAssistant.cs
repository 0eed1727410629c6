// Stand-in for DevExpress Utils.Taskbar: TaskbarAssistant, the progress shown on the program's taskbar button
// (kept here; the desktop's taskbar is not reached).
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.Utils.Taskbar
{
    public enum TaskbarButtonProgressMode { NoProgress, Indeterminate, Normal, Error, Paused }

    public class TaskbarAssistant : Component
    {
        public TaskbarAssistant() { }

        public TaskbarAssistant(IContainer container) : this()
        {
            container?.Add(this);
        }

        public Control ParentControl { get; set; }
        public TaskbarButtonProgressMode ProgressMode { get; set; }
        public long ProgressCurrentValue { get; set; }
        public long ProgressMaximumValue { get; set; } = 100;
        public string OverlayIcon2 { get; set; }
        public System.Drawing.Icon OverlayIcon { get; set; }
        public string IconsAssembly { get; set; }
    }
}
