/*
 * Wraps a Python import script whose TableImporting and TablesImporting functions are looked up
 * once at construction, so a missing function fails before any run. Each Run method holds the GIL,
 * points the process working directory at the script's folder, and passes the parameters as a
 * Python dict plus the converted context.
 */
using Python.Runtime;

namespace IxriZo
{
    internal class UserImporterScript : UserScript
    {
        private readonly PyObject? _tableImportingFunc, _tablesImportingFunc;

        internal UserImporterScript(string scriptFile) : base(scriptFile)
        {
            _tableImportingFunc = GetPyFunc("TableImporting");
            _tablesImportingFunc = GetPyFunc("TablesImporting");
        }

        /// <summary>
        /// Exactly one element of the pair is non-null: any constructor exception, such as a
        /// missing file or missing function, is returned as its full text in ParseError instead of
        /// being thrown.
        /// </summary>
        internal static (UserImporterScript? Script, string? ParseError /*Failure info*/) From(string scriptFile)
        {
            try
            {
                return (new UserImporterScript(scriptFile), null);
            }
            catch (Exception ex)
            {
                return (null, ex.ToString());
            }
        }

        public void RunTableImporting(IDictionary<string, string> parameters, GalteZa.IImportContext context)
        {
            using (Py.GIL())
            {
                Directory.SetCurrentDirectory(WorkingDir);
                _tableImportingFunc!.Invoke([ToPyDict(parameters), context.ToPython()]);
            }
        }

        public void RunTablesImporting(IDictionary<string, string> parameters, GalteZa.IImportContext context)
        {
            using (Py.GIL())
            {
                Directory.SetCurrentDirectory(WorkingDir);
                _tablesImportingFunc!.Invoke([ToPyDict(parameters), context.ToPython()]);
            }
        }
    }
}
