// Stand-in for the reporting library's data-bound report section (DevExpress.XtraReports.UI.XtraReportBase):
// a band with its own bands, data source and filter.
using System;

namespace DevExpress.XtraReports.UI
{
    public class XtraReportBase : Band
    {
        public BandCollection Bands { get; } = new BandCollection();

        public object DataSource { get; set; }

        public string FilterString { get; set; } = string.Empty;

        /// <summary>Raised when a document is built, before the data source is read.</summary>
        public event EventHandler DataSourceDemanded;

        protected virtual void OnDataSourceDemanded(EventArgs e)
        {
            DataSourceDemanded?.Invoke(this, e);
        }
    }
}
