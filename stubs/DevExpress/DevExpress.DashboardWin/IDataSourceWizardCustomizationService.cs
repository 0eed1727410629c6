// Stand-in for the dashboard designer's data source wizard hook (DevExpress.DashboardWin.IDataSourceWizardCustomizationService)
// and its settings.
using DevExpress.DashboardCommon;
using DevExpress.DataAccess.UI.Wizard;
using DevExpress.DataAccess.Wizard;

namespace DevExpress.DashboardWin
{
    public interface IDataSourceWizardCustomizationService
    {
        void CustomizeDataSourceWizard(IWizardCustomization<DashboardDataSourceModel> customization);
    }

    public class SqlWizardSettings
    {
        public SensitiveInfoSavingBehavior DatabaseCredentialsSavingBehavior { get; set; } = SensitiveInfoSavingBehavior.Prompt;
    }

    public class DataSourceWizardSettings
    {
        public SqlWizardSettings SqlWizardSettings { get; } = new SqlWizardSettings();
    }

    public class DataSourceOptions
    {
        public DevExpress.DataAccess.DocumentLoadingBehavior ObjectDataSourceLoadingBehavior { get; set; } = DevExpress.DataAccess.DocumentLoadingBehavior.Prompt;
    }
}
