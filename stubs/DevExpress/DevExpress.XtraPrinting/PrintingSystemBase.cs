// Stand-in for the printing library's printing system (DevExpress.XtraPrinting.PrintingSystemBase), a whole engine:
// here it holds the pages a report's document was built into, as lines of text, and which preview commands show.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraPrinting
{
    public class PrintingSystemBase
    {
        private readonly Dictionary<PrintingSystemCommand, CommandVisibility> visibility = new Dictionary<PrintingSystemCommand, CommandVisibility>();

        /// <summary>Each page's lines.</summary>
        internal List<List<string>> Pages { get; } = new List<List<string>>();

        /// <summary>Raised when the document's pages were built again.</summary>
        internal event EventHandler DocumentChanged;

        public void SetCommandVisibility(PrintingSystemCommand command, CommandVisibility value)
        {
            visibility[command] = value;
        }

        internal CommandVisibility GetCommandVisibility(PrintingSystemCommand command)
        {
            return visibility.TryGetValue(command, out CommandVisibility value) ? value : CommandVisibility.All;
        }

        internal void SetPages(IEnumerable<List<string>> pages)
        {
            Pages.Clear();
            Pages.AddRange(pages);
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
