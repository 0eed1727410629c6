// Stand-in for DevExpress XtraEditors: SearchControl, a text box that passes what the user types (at once or on
// Enter) to the control it searches, through that control's search provider.
using System;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemSearchControl : RepositoryItemButtonEdit
    {
        protected override Controls.ButtonPredefines DefaultButtonKind => DevExpress.XtraEditors.Controls.ButtonPredefines.Search;

        public bool ShowMRUButton { get; set; }
        public bool AllowAutoApply { get; set; } = true;
        public bool ShowSearchButton { get; set; } = true;
        public bool ShowClearButton { get; set; } = true;
        public int FindDelay { get; set; } = 1000;

        public override BaseEdit CreateEditor() => new SearchControl();
    }
}

namespace DevExpress.XtraEditors
{
    public class SearchControl : ButtonEdit, ISearchControl
    {
        private readonly Timer delay = new Timer();
        private ISearchControlClient client;
        private SearchControlProviderBase provider;

        public SearchControl()
        {
            delay.Tick += (sender, e) =>
            {
                delay.Stop();
                ApplyFilter();
            };
            KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    delay.Stop();
                    ApplyFilter();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Escape)
                    ClearFilter();
            };
        }

        public new RepositoryItemSearchControl Properties => (RepositoryItemSearchControl)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemSearchControl();

        public string SearchText => Convert.ToString(EditValue) ?? string.Empty;

        public ISearchControlClient Client
        {
            get => client;
            set
            {
                if (client == value)
                    return;
                client?.SetSearchControl(null);
                provider?.Dispose();
                provider = null;
                client = value;
                if (client != null)
                {
                    provider = client.CreateSearchProvider();
                    client.SetSearchControl(this);
                }
            }
        }

        public void ClearFilter()
        {
            EditValue = string.Empty;
            ApplyFilter();
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            if (!Properties.AllowAutoApply)
                return;
            delay.Stop();
            delay.Interval = Math.Max(1, Properties.FindDelay);
            delay.Start();
        }

        protected override void OnButtonClick(DevExpress.XtraEditors.Controls.EditorButton button)
        {
            base.OnButtonClick(button);
            if (button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Search)
                ApplyFilter();
            else if (button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Clear)
                ClearFilter();
        }

        private void ApplyFilter()
        {
            if (client == null)
                return;
            var args = new SearchControlQueryParamsEventArgs(SearchText);
            client.ApplyFindFilter(provider?.GetCriteriaInfo(args) ?? new TextSearchInfo(SearchText));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                delay.Dispose();
                provider?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
