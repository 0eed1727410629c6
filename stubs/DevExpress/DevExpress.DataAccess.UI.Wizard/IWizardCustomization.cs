// Stand-in for the data source wizard's customization (DevExpress.DataAccess.UI.Wizard.IWizardCustomization<TModel>):
// which page view class stands for a page, and instances the wizard's pages use.
namespace DevExpress.DataAccess.UI.Wizard
{
    public interface IWizardCustomization<TModel>
    {
        void RegisterPageView<TPageView, TPageViewImplementation>() where TPageViewImplementation : TPageView;

        void RegisterInstance<TService>(TService instance);
    }
}
