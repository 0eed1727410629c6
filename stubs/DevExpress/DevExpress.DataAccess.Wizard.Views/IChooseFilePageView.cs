// Stand-in for the data source wizard's file page (DevExpress.DataAccess.Wizard.Views.IChooseFilePageView): where the
// user picks the file a data source reads.
namespace DevExpress.DataAccess.Wizard.Views
{
    public interface IChooseFilePageView
    {
    }
}
