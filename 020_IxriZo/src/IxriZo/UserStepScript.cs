/*
 * Wraps a Python step script whose Execute function is fetched at construction. RunStepScript
 * calls that function under the GIL from the script's folder and maps its return value to an
 * ExitType.
 */
using Python.Runtime;
using GalteZa;

using RunStepScriptResult = WeltaNor.RunStepScriptResult;

namespace IxriZo
{
    internal class UserStepScript : UserScript
    {
        private readonly PyObject? _executeFunc;

        internal UserStepScript(string scriptFile) : base(scriptFile)
        {
            _executeFunc = GetPyFunc("Execute");
        }

        internal static (UserStepScript? Script, string? ParseError /*Failure info*/) From(string scriptFile)
        {
            try
            {
                return (new UserStepScript(scriptFile), null);
            }
            catch (Exception ex)
            {
                return (null, ex.ToString());
            }
        }

        internal RunStepScriptResult RunStepScript(IPropertyReaders propertyReaders, IStepExecutionContext context)
        {
            if (_executeFunc == null)
                throw new DorvetecRuntimeException("Invalid script");

            using (Py.GIL())
            {
                Directory.SetCurrentDirectory(WorkingDir);

                // The Python result object is disposed when this block exits, after its value has
                // already been read into the enum.
                using (var result = _executeFunc.Invoke([propertyReaders.ToPython(), context.ToPython()]))
                {
                    ExitType exitCode = ExitType.AlternateExit;
                    try
                    {
                        exitCode = (ExitType)result!.As<int>();
                    }
                    catch
                    {
                        exitCode = result!.As<ExitType>();
                    }

                    return new RunStepScriptResult(exitCode, true);
                }
            }
        }
    }
}
