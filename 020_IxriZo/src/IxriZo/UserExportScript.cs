using Python.Runtime;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxriZo
{
    /// <summary>
    /// Encapsulates the contract of a Python user export script.
    /// </summary>
    internal class UserExportScript : UserScript
    {
        private readonly PyObject _executeFunc;

        /// <summary>
        /// Creates a new instance of a Python user export script.
        /// </summary>
        /// <param name="scriptFile">The absolute path of the Python user script file</param>
        internal UserExportScript(string scriptFile) : base(scriptFile)
        {
            // The script is loaded and its Execute function resolved in the constructor, so a
            // script without Execute fails in From and not later in RunExecute.
            _executeFunc = GetPyFunc("Execute");
        }

        /// <summary>
        /// Creates a new instance of a Python user export script.
        /// </summary>
        /// <param name="scriptFile">The absolute path of the Python user script file</param>
        /// <returns>On success, the script. On failure, null and an error message.</returns>
        internal static (UserExportScript? script, string? err) From(string scriptFile)
        {
            try
            {
                return (new UserExportScript(scriptFile), null);
            }
            catch (Exception e)
            {
                // Every exception becomes its full text, stack trace included, so the caller gets
                // a message and no exception object.
                return (null, e.ToString());
            }
        }

        /// <summary>
        /// Executes the script execute function.
        /// </summary>
        /// <param name="parameters">The export parameters.</param>
        /// <param name="context">The export context.</param>
        public void RunExecute(IDictionary<string, string> parameters, GalteZa.IExportContext context)
        {
            using (Py.GIL())
            {
                // The process-wide current directory is changed, which lets relative paths in the
                // script resolve against the scripts folder; this also affects every other thread
                // in the process.
                Directory.SetCurrentDirectory(WorkingDir);
                // Execute is called with two positional arguments, the parameters as a Python dict
                // and the wrapped context, and its return value is ignored.
                _ = _executeFunc.Invoke(
                    [
                        UserScript.ToPyDict(parameters),
                        context.ToPython()
                    ]
                );
            }
        }
    }
}
