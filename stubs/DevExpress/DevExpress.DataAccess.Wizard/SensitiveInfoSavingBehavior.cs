// Stand-in for the data access wizard's option (DevExpress.DataAccess.Wizard.SensitiveInfoSavingBehavior): whether
// database credentials are saved with a data source.
namespace DevExpress.DataAccess.Wizard
{
    public enum SensitiveInfoSavingBehavior
    {
        Prompt,
        Always,
        Never
    }
}
