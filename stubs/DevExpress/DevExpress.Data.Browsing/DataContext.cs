// Stand-in for DevExpress Data.Browsing: DataContext, which resolves a data member path (for example
// "Orders.Customer.Name") of a data source to its list or value.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.Data.Browsing
{
    public class DataContext : IDisposable
    {
        public DataContext() { }

        public DataContext(bool suppressListFilling) { }

        /// <summary>The list a data member of a source names (the source's own list for an empty member).</summary>
        public object GetDataSource(object dataSource, string dataMember) => ListBindingHelper.GetList(dataSource, dataMember ?? string.Empty);

        public string GetDataMemberDisplayName(object dataSource, string dataMember)
        {
            if (string.IsNullOrEmpty(dataMember))
                return string.Empty;
            var last = dataMember.Substring(dataMember.LastIndexOf('.') + 1);
            var properties = ListBindingHelper.GetListItemProperties(dataSource);
            return properties.Find(last, true)?.DisplayName ?? last;
        }

        public PropertyDescriptorCollection GetItemProperties(object dataSource, string dataMember) => ListBindingHelper.GetListItemProperties(dataSource, dataMember ?? string.Empty, null);

        public void Dispose() { }
    }
}
