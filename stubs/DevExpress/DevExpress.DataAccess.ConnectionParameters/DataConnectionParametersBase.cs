// Stand-in for the data access library's connection settings (DevExpress.DataAccess.ConnectionParameters). The
// dashboard designer form imports this namespace; no App code uses the type yet, it is here so the namespace exists.
namespace DevExpress.DataAccess.ConnectionParameters
{
    public abstract class DataConnectionParametersBase
    {
    }
}
