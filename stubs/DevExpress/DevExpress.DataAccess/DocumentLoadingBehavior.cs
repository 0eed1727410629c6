// Stand-in for the data access library's loading option (DevExpress.DataAccess.DocumentLoadingBehavior): whether an
// object data source read from a document is used as it is.
namespace DevExpress.DataAccess
{
    public enum DocumentLoadingBehavior
    {
        Prompt,
        LoadAsIs,
        LoadSafely
    }
}
