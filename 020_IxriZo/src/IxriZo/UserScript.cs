/*
 * Base for a loaded Python script. The constructor reads the file, adds its folder to sys.path and
 * compiles it into a uniquely named module, recording a compile failure in ParseError rather than
 * throwing. Subclasses then call GetPyFunc to fetch the functions they need, and it throws when
 * the module is absent or lacks that name. The process-wide current directory is switched to the
 * script folder at load and through NotifyScriptCallback, whose returned scope restores the
 * previous directory.
 */
using GalteZa;
using Python.Runtime;

namespace IxriZo
{
    internal abstract class UserScript : IDisposable
    {
        private static int NEXT_MODULE_ID = 1;
        private const string MODULE_NAME_PREFIX = "ScriptHostPython";

        protected PyModule? _pyModule { get; private set; }
        public string? WorkingDir { get; private set; }
        public string? ParseError { get; private set; }

        /// <summary>
        /// Folds every entry into one new PyDict, converting each value with ToPython; an empty
        /// input yields an empty dict.
        /// </summary>
        protected static PyDict ToPyDict<TVal>(IDictionary<string, TVal> dict) =>
            dict.Aggregate(new PyDict(), (PyDict o, KeyValuePair<string, TVal> kv) => { o[kv.Key] = kv.Value.ToPython(); return o; });

        private List<PyObject> _pyFuncs = [];

        protected UserScript(string scriptPath)
        {
            if (!File.Exists(scriptPath))
                throw new InvalidOperationException($"When attempting to parse, cannot find python file '{scriptPath}'");

            WorkingDir = Path.GetFullPath(Path.GetDirectoryName(scriptPath)
                ?? throw new Exception($"Failed to get directory name for '{scriptPath}'"));
            Directory.SetCurrentDirectory(WorkingDir);

            string scriptContent = string.Empty;
            // Makes up to five reads, 100 ms apart: failures on attempts 0 to 3 are swallowed
            // before a wait, while a failure on attempt 4 fails the filter and escapes the
            // constructor.
            for (int retry = 0; retry < 5; retry++)
            {
                try
                {
                    scriptContent = File.ReadAllText(scriptPath);
                    break;
                }
                catch (Exception) when (retry < 4)
                {
                    Thread.Sleep(100);//Another wrapper/host might be still writing the file
                }
            }

            using (Py.GIL())
            {
                try
                {
                    // Add script directory to Python path so imports work regardless of cwd
                    dynamic sys = Py.Import("sys");
                    dynamic path = sys.path;
                    // Checking first stops repeated loads from the same folder from adding
                    // duplicate path entries.
                    if (path.count(WorkingDir) == 0)
                    {
                        // Not on the path yet, so we can add it
                        path.append(WorkingDir);
                    }

                    // The counter starts at 1 and is incremented before use, so the first module
                    // is named ScriptHostPython___simiomodule2, and each later load requests a new
                    // name.
                    Interlocked.Increment(ref NEXT_MODULE_ID);
                    _pyModule = PyModule.FromString($"{MODULE_NAME_PREFIX}___simiomodule{NEXT_MODULE_ID}", scriptContent, scriptPath);
                }
                catch (Exception ex)
                {
                    ParseError = ex.ToString();
                }
            }
        }

        protected PyObject? GetPyFunc(string name)
        {
            if (_pyModule == null)
                throw new DorvetecRuntimeException($"The script failed to parse: {ParseError}");

            try
            {
                // GetAttr throws when the name is missing, and the catch turns that into the
                // must-define message.
                using var gil = Py.GIL();
                return _pyModule.GetAttr(name);
            }
            catch (Exception ex)
            {
                throw new DorvetecRuntimeException($"The script must define a(n) {name}() function. Error: {ex.Message}");
            }
        }

        private class DisposeGILAndResetCWD : IDisposable
        {
            private Py.GILState pyGIL = null;
            private string oldWorkingDir = null;

            public DisposeGILAndResetCWD(Py.GILState pyGIL, string oldWorkingDir)
            {
                this.pyGIL = pyGIL;
                this.oldWorkingDir = oldWorkingDir;
            }

            public void Dispose()
            {
                this.pyGIL.Dispose();
                Directory.SetCurrentDirectory(this.oldWorkingDir);
            }
        }

        /// <summary>
        /// The caller must dispose the result, typically with using: it holds the GIL, and
        /// disposing it releases the GIL first and then restores the directory captured here.
        /// </summary>
        internal IDisposable NotifyScriptCallback()
        {
            var curWorkingDir = Directory.GetCurrentDirectory();//Don't assume the current working dir was set by the caller, likely to be wrong
            Directory.SetCurrentDirectory(this.WorkingDir!);
            return new DisposeGILAndResetCWD(Py.GIL(), curWorkingDir);
        }

        public void Dispose()
        {
            this._pyModule?.Dispose();
            this._pyModule = null;
            this._pyFuncs.ForEach(pyFunc => pyFunc.Dispose());
            this._pyFuncs.Clear();
        }
    }
}
