/*
 * Finds the non-generic subclasses of a given type in the non-dynamic assemblies loaded into the
 * application domain whose names pass a name filter, and calls an action on each. Tracing goes to
 * both the console and the trace listeners, and only while the static TraceEnabled flag is set.
 * Assemblies passed to RegisterAssembly are kept in a separate set guarded by a lock, while the
 * scan reads the application domain's list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Parsing
{
    internal class TypeScanner
    {
        private static bool _traceEnabled = false;
        private static readonly object AssembliesLock = new object();
        private static readonly HashSet<Assembly> Assemblies = new HashSet<Assembly>();

        public TypeScanner()
        {
        }

        public static bool TraceEnabled
        {
            get
            {
                return _traceEnabled;
            }
            set
            {
                _traceEnabled = value;
            }
        }

        public static IEnumerable<Assembly> RegisteredAssemblies
        {
            get
            {
                lock (AssembliesLock)
                {
                    // A copy taken under the lock, so callers can enumerate it while other threads
                    // register assemblies.
                    return Assemblies.ToArray();
                }
            }
        }

        private static void Log(string message)
        {
            if (TraceEnabled)
            {
                Console.WriteLine(message);
                Trace.WriteLine(message);
            }
        }

        public static void ForEachSubclassOf<T>(Action<Type> action)
        {
            Type baseType = typeof(T);
            Log("Type loading at stack trace: " + Environment.StackTrace);
            Log("Entered ForEachSubclassOf for type '" + baseType.Name + "'");
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies are skipped before the log reads Location, which they do not
                // support.
                if (!assembly.IsDynamic)
                {
                    Log($"Scanning assembly '{assembly.FullName}' from '{assembly.Location}'");
                    // Only assemblies whose full name contains "Dorvetec" are scanned, and those
                    // also containing "DorvetecTest" are excluded.
                    if (assembly.FullName.Contains("Dorvetec") && !assembly.FullName.Contains("DorvetecTest"))
                    {
                        try
                        {
                            // If GetTypes throws, none of this assembly's types reach the action,
                            // but the scan goes on with the next assembly.
                            foreach (Type type in assembly.GetTypes())
                            {
                                // IsSubclassOf excludes T itself and, when T is an interface, its
                                // implementers.
                                if (type.IsSubclassOf(baseType) && !type.IsGenericType)
                                {
                                    action.Invoke(type);
                                }
                            }
                        }
                        catch (TypeLoadException ex)
                        {
                            Log("Type load exception for '" + ex.TypeName + "'. Message: " + ex.Message);
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // Types holds null for each type that failed to load, logged as "[No
                            // type]".
                            IEnumerable<string> typeNames = ex.Types?.Select(type => type?.Name ?? "[No type]") ?? Enumerable.Empty<string>();
                            Log($"Reflection type load exception for '{string.Join(", ", typeNames)}'. Message: {ex.Message}. Stack trace: {ex.StackTrace}");
                            if (ex.LoaderExceptions != null)
                            {
                                foreach (Exception loaderException in ex.LoaderExceptions)
                                {
                                    LogException(loaderException, "LoadException");
                                }
                            }
                        }
                    }
                }
            }
            Log("Leaving ForEachSubclassOf");
        }

        private static void LogException(Exception exception, string prefix)
        {
            Log($"{prefix} - Message: '{exception.Message}'. Stack trace: {exception.StackTrace}");
            if (exception.InnerException != null)
            {
                // Inner exceptions are logged recursively, each level adding a backslash and Inner
                // to the prefix, e.g. LoadException\Inner.
                LogException(exception.InnerException, prefix + "\\Inner");
            }
        }

        public static void RegisterAssembly(Assembly assembly)
        {
            lock (AssembliesLock)
            {
                // A HashSet, so registering the same assembly twice keeps one entry.
                Assemblies.Add(assembly);
            }
        }
    }
}
