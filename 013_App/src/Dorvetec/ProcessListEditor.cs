using System.Windows.Forms;

namespace Dorvetec
{
    /// <summary>
    /// The process list editor of the property grid; the main window owns the windows it opens.
    /// </summary>
    internal static class ProcessListEditor
    {
        public static Control OwnerControl { get; set; }
    }
}
