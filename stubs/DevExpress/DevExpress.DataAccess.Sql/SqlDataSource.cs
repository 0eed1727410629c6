// Stand-in for the data access library's SQL data source (DevExpress.DataAccess.Sql.SqlDataSource). The dashboard
// designer form imports this namespace; no App code uses the type yet, it is here so the namespace exists.
namespace DevExpress.DataAccess.Sql
{
    public class SqlDataSource
    {
    }
}
