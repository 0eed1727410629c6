/*
 * A data source wizard file page whose open-file dialog starts in the current user's desktop
 * folder.
 */
using System;
using DevExpress.DataAccess.UI.Wizard.Views;

namespace App.Dashboards
{
    internal class DesktopFileChooserPage : ChooseFilePageView
    {
        public DesktopFileChooserPage()
        {
            openDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }
    }
}
