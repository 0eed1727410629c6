// Stand-in for the data access library's Excel data source (DevExpress.DataAccess.Excel.ExcelDataSource). The dashboard
// designer form imports this namespace; no App code uses the type yet, it is here so the namespace exists.
namespace DevExpress.DataAccess.Excel
{
    public class ExcelDataSource
    {
    }
}
