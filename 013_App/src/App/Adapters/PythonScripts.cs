/*
 * Loads Python script files into embedded Python modules and calls named functions in them for
 * step, import and export work. The base class checks that the file exists, reads it with retries,
 * adds its folder to sys.path and compiles the text as a module under the GIL, keeping any parse
 * error. Derived constructors then look up the functions they need, so a script that fails to
 * parse or lacks a function fails at construction. Each run takes the GIL, sets the process
 * current directory to the script folder and passes converted arguments to the stored function.
 */
using Python.Runtime;
using ScriptHost;
using GalteZa;
using WeltaNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

#pragma warning disable CA1416 // Validate platform compatibility
#pragma warning disable IDE0130 // Namespace does not match folder structure
namespace App.Adapters
{
	/// <summary>
	/// Requires the script to define Execute; its return value becomes the step's exit type.
	/// </summary>
	internal class StepScript : PythonScript
	{
		private readonly PyObject _callable;

		internal StepScript(string path) : base(path)
		{
			_callable = GetScriptFunction("Execute");
		}

		/// <summary>
		/// Returns either a script with a null error or a null script with the full exception text,
		/// never both.
		/// </summary>
		internal static (StepScript script, string error) TryCreate(string path)
		{
			try
			{
				return (new StepScript(path), null);
			}
			catch (Exception e)
			{
				return (null, e.ToString());
			}
		}


		internal static (StepScript script, string error) A(string path) => TryCreate(path);

		internal RunStepScriptResult A(IPropertyReaders propReaders, IStepExecutionContext context) => RunStep(propReaders, context);

		internal RunStepScriptResult RunStep(IPropertyReaders propReaders, IStepExecutionContext context)
		{
			if (_callable == null)
				throw new DorvetecRuntimeException("Invalid script");

			// The GIL is held for the whole call, including the conversion of the Python result.
			using (Py.GIL())
			{
				// if not set, resources aren't found (model dir)
				Directory.SetCurrentDirectory(GetDirectory());

				using (PyObject evaluate = _callable.Invoke(propReaders.ToPython(), context.ToPython()))
				{
					// Both branches below overwrite this value; if both conversions throw, that
					// exception leaves the method.
					ExitType exitType = ExitType.FirstExit;
					try
					{
						// An integer result is cast directly, so a script returning 1 yields the
						// ExitType whose underlying value is 1.
						exitType = (ExitType)evaluate.As<int>();
					}
					catch
					{
						// if dorvetec isn't loaded, python can't find the definition of the enum correctly.
						exitType = evaluate.As<ExitType>();
					}
					// The success flag is always true here; failures surface as exceptions
					// instead.
					return new RunStepScriptResult(exitType, true);
				}
			}
		}
	}

	/// <summary>
	/// The constructor looks up both TableImporting and TablesImporting, so a script must define
	/// both or construction throws.
	/// </summary>
	internal class ImportScript : PythonScript
	{
		private readonly PyObject _callable;
		private readonly PyObject _datasetCallable;
		internal ImportScript(string path) : base(path)
		{
			_callable = GetScriptFunction("TableImporting");
			_datasetCallable = GetScriptFunction("TablesImporting");
		}

		internal static (ImportScript script, string error) TryCreate(string path)
		{
			try
			{
				return (new ImportScript(path), null);
			}
			catch (Exception e)
			{
				return (null, e.ToString());
			}
		}


		internal static (ImportScript script, string error) A(string path) => TryCreate(path);

		/// <summary>Imports one table (the context names it).</summary>
		public void A(IDictionary<string, string> optionValues, IImportContext context) => ImportTable(optionValues, context);

		/// <summary>Imports in one step, the script choosing its tables.</summary>
		public void a(IDictionary<string, string> optionValues, IImportContext context) => ImportTables(optionValues, context);

		/// <summary>
		/// Calls TableImporting with the options as a Python dict; the function's return value is
		/// discarded.
		/// </summary>
		public void ImportTable(IDictionary<string, string> optionValues, IImportContext context)
		{
			using (Py.GIL())
			{
				// if not set, resources aren't found (model dir)
				Directory.SetCurrentDirectory(GetDirectory());

				_callable.Invoke(ToPyDict(optionValues), context.ToPython());
			}
		}
		/// <summary>
		/// Same as ImportTable but calls TablesImporting, which picks the tables itself.
		/// </summary>
		public void ImportTables(IDictionary<string, string> optionValues, IImportContext context)
		{

			using (Py.GIL())
			{
				// if not set, resources aren't found (model dir)
				Directory.SetCurrentDirectory(GetDirectory());

				_datasetCallable.Invoke(ToPyDict(optionValues), context.ToPython());
			}
		}
	}
	/// <summary>
	/// Requires the script to define Execute, called with the options dict and export context.
	/// </summary>
	internal class ExportScript : PythonScript
	{
		private readonly PyObject _callable;
		internal ExportScript(string path) : base(path)
		{
			_callable = GetScriptFunction("Execute");
		}

		internal static (ExportScript script, string error) TryCreate(string path)
		{
			try
			{
				return (new ExportScript(path), null);
			}
			catch (Exception e)
			{
				return (null, e.ToString());
			}
		}


		internal static (ExportScript script, string error) A(string path) => TryCreate(path);

		public void A(IDictionary<string, string> optionValues, IExportContext context) => Execute(optionValues, context);

		public void Execute(IDictionary<string, string> optionValues, IExportContext context)
		{
			using (Py.GIL())
			{
				// if not set, resources aren't found (model dir)
				Directory.SetCurrentDirectory(GetDirectory());

				_callable.Invoke(ToPyDict(optionValues), context.ToPython());
			}
		}
	}
}

namespace ScriptHost
{
	internal abstract class PythonScript : IDisposable
	{
		private PyModule _pyScript;
		private string _path;
		private readonly List<PyObject> _borrowedReferences = new List<PyObject>();
		private const string ModuleNamePrefix = "ScriptHostPython";
		/// <summary>
		/// Shared by all scripts, so each compiled module gets a different numeric suffix in its
		/// name.
		/// </summary>
		private static int _index = 1;

		protected PyModule Module
		{
			get => _pyScript;
			private set => _pyScript = value;
		}

		private void SetDirectory(string value)
		{
			_path = value;
		}

		public string GetDirectory()
		{
			return _path;
		}

		public string a() => GetDirectory();

		public string ParseError
		{
			get;
			private set;
		}

		/// <summary>
		/// Folds the entries into a new PyDict, converting each value to Python; an empty input
		/// gives an empty dict.
		/// </summary>
		protected static PyDict ToPyDict<TVal>(IDictionary<string, TVal> dict)
		{
			return dict.Aggregate(new PyDict(), (acc, val) =>
			{
				acc[val.Key] = val.Value.ToPython();
				return acc;
			});
		}

		/// <summary>
		/// unpacks script, determines path.
		/// </summary>
		protected PythonScript(string script)
		{
			if (!File.Exists(script))
			{
				throw new InvalidOperationException("When attempting to parse, cannot find python file '" + script + "'");
			}

			// GetDirectoryName returns null for a root path, which throws here; the folder is
			// stored as an absolute path.
			SetDirectory(System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(script) ?? throw new Exception("Failed to get directory name for '" + script + "'")));

			// if not set, resources aren't found (model dir)
			Directory.SetCurrentDirectory(GetDirectory());

			// we retry the file load because it is on a network and latency could cause an issue reading the file the first time (?)
			var scriptText = string.Empty;
			// Up to five reads; the filter lets the first four failures be swallowed, while a
			// fifth failure leaves the constructor.
			for (var i = 0; i < 5; i++)
			{
				// read stream, then load as python script
				try
				{
					scriptText = File.ReadAllText(script);
					break;
				}
				catch (Exception e) when (i < 4)
				{
				}

				// Reached only after a failed read, so four failures add about 400 ms before the
				// last try.
				Thread.Sleep(100); // sleep a bit before retrying

			}

			using (Py.GIL())
			{
				try
				{
					dynamic sys = Py.Import("sys");
					dynamic sysPath = sys.path;
					// Adding the folder only once keeps sys.path free of repeats when several
					// scripts share a folder, and lets scripts import sibling modules.
					if (sysPath.count(GetDirectory()) == 0)
					{
						sysPath.append(GetDirectory());
					}
					// The counter starts at 1 and is raised before use, so in a single-threaded
					// run the first module name ends in 2.
					Interlocked.Increment(ref _index);
					Module = PyModule.FromString($"{ModuleNamePrefix}___simiomodule{_index}", scriptText, script);
				}
				catch (Exception ex)
				{
					// Module stays null on failure; GetScriptFunction later reports this text.
					ParseError = ex.ToString();
				}
			}
		}

		/// <summary>
		/// Checks that the python process has parsed and contains the requested function
		/// </summary>
		protected PyObject GetScriptFunction(string methodName)
		{
			// Turns an earlier parse failure into an exception at the point a derived constructor
			// asks for a function.
			if (Module == null)
				throw new DorvetecRuntimeException("The script failed to parse: " + ParseError);


			try
			{
				using (Py.GIL())
				{
					return Module.GetAttr(methodName);
				}
			}
			catch (Exception e)
			{
				// A missing attribute is reported as a missing function, with the Python message
				// appended.
				throw new DorvetecRuntimeException("The script must define a(n) " + methodName + "() function. Error: " + e.Message);
			}
		}

		/// <summary>
		/// Releases the GIL first, then restores the directory that was current before the scope
		/// was entered.
		/// </summary>
		private class GilDirectoryScope : IDisposable
		{
			private Py.GILState pyGIL;
			private string _curDir;

			public GilDirectoryScope(Py.GILState pyGIL, string curDir)
			{
				this.pyGIL = pyGIL;
				_curDir = curDir;
			}

			public void Dispose()
			{
				pyGIL.Dispose();
				Directory.SetCurrentDirectory(_curDir);
			}
		}

		/// <summary>
		/// The caller must dispose the result to release the GIL and put back the previous current
		/// directory.
		/// </summary>
		internal IDisposable EnterScriptScope()
		{
			var curDir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(GetDirectory());
			return new GilDirectoryScope(Py.GIL(), curDir);
		}

		internal IDisposable b() => EnterScriptScope();

		/// <summary>
		/// After this, Module is null, so later function lookups throw the parse-failure exception.
		/// </summary>
		public void Dispose()
		{
			Module?.Dispose();
			Module = null;
			_borrowedReferences.ForEach(b => b.Dispose());
			_borrowedReferences.Clear();
		}
	}
}
