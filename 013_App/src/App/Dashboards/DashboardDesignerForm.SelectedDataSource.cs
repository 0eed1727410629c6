/*
 * Makes the form's stored dashboard data source the designer's selected data source, and leaves
 * the designer's current selection unchanged when none is stored.
 */
using DevExpress.DashboardCommon;
using DevExpress.DashboardWin.Bars;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using System.Windows.Forms;


namespace App.Dashboards
{
    internal partial class DashboardDesignerForm : XtraForm
    {
        private void ApplySelectedDataSource()
        {

            if (dashboardDataSource != null)
            {
                designer.SelectedDataSource = dashboardDataSource;
            }
        }
    }
}
