/*
 * Customizes the dashboard data source wizard: the file page opens at the desktop, and file URLs
 * resolve against a configurable base directory.
 */
using System;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWin;
using DevExpress.DataAccess.UI.Wizard;
using DevExpress.DataAccess.Wizard.Views;
using DevExpress.Utils;
using DevExpress.Utils.Url;

namespace App.Dashboards
{
    internal class WizardCustomizer : IDataSourceWizardCustomizationService
    {
        private readonly string baseDirectory;

        public WizardCustomizer(string baseDirectory)
        {
            this.baseDirectory = baseDirectory;
        }

        public void CustomizeDataSourceWizard(IWizardCustomization<DashboardDataSourceModel> customization)
        {
            customization.RegisterPageView<IChooseFilePageView, DesktopFileChooserPage>();
            // A null base directory falls back to the desktop folder, the same place the file
            // page's dialog starts.
            customization.RegisterInstance<UrlResolver>(new DesktopUrlResolver(baseDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop)));
        }
    }
}
