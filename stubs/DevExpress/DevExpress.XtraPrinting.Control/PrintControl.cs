// Stand-in for the printing library's preview control (DevExpress.XtraPrinting.Control.PrintControl): a WinForms
// control that shows the pages of a printing system one under another, scrolling when they do not fit.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraPrinting.Control
{
    public class PrintControl : ScrollableControl
    {
        private const int PageWidth = 600;
        private const int Margin = 24;
        private PrintingSystemBase printingSystem;

        public PrintControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            AutoScroll = true;
            BackColor = Color.Gray;
        }

        public PrintingSystemBase PrintingSystem
        {
            get => printingSystem;
            set
            {
                if (printingSystem != null)
                    printingSystem.DocumentChanged -= OnDocumentChanged;
                printingSystem = value;
                if (printingSystem != null)
                    printingSystem.DocumentChanged += OnDocumentChanged;
                OnDocumentChanged(this, EventArgs.Empty);
            }
        }

        private void OnDocumentChanged(object sender, EventArgs e)
        {
            int height = Margin;
            if (printingSystem != null)
                foreach (var page in printingSystem.Pages)
                    height += PageHeight(page) + Margin;
            AutoScrollMinSize = new Size(PageWidth + 2 * Margin, height);
            Invalidate();
        }

        private int PageHeight(System.Collections.Generic.List<string> page) => Math.Max(200, (page.Count + 2) * Font.Height);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (printingSystem == null)
                return;
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            int top = Margin;
            foreach (var page in printingSystem.Pages)
            {
                var sheet = new Rectangle(Margin, top, PageWidth, PageHeight(page));
                e.Graphics.FillRectangle(Brushes.White, sheet);
                e.Graphics.DrawRectangle(Pens.Black, sheet);
                int y = sheet.Top + Font.Height;
                foreach (string line in page)
                {
                    e.Graphics.DrawString(line, Font, Brushes.Black, sheet.Left + Font.Height, y);
                    y += Font.Height;
                }
                top = sheet.Bottom + Margin;
            }
        }
    }
}
