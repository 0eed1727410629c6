// Stand-in for the dashboard library's data events (DevExpress.DashboardCommon): a data source asking for its rows,
// and an Excel source asking where its file is.
using System;

namespace DevExpress.DashboardCommon
{
    public class DataLoadingEventArgs : EventArgs
    {
        public DataLoadingEventArgs(string dataSourceName)
        {
            DataSourceName = dataSourceName;
        }

        public string DataSourceName { get; }

        public object Data { get; set; }

        /// <summary>Whether the data given replaces the data the source already holds.</summary>
        public bool OverwriteDataSourceProperty { get; set; }
    }

    public class ExcelDataSourceBeforeFillEventArgs : EventArgs
    {
        public ExcelDataSourceBeforeFillEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
    }
}
