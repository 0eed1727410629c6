// Stand-in for the reporting library's parameter list (DevExpress.XtraReports.Parameters.ParameterCollection).
using System.Collections.ObjectModel;
using System.Linq;

namespace DevExpress.XtraReports.Parameters
{
    public class ParameterCollection : Collection<Parameter>
    {
        /// <summary>The parameter with that name, or null.</summary>
        public Parameter this[string name] => this.FirstOrDefault(p => p.Name == name);
    }
}
