/*
 * Command-line entry point for a separate import process: it reads /type, /input and /output, runs
 * the matching importer and saves the ImportResult in binary form to the output file. A static
 * constructor hooks assembly resolution so importer assemblies load from an architecture-specific
 * folder, and Main prepares the native runtime before any importer is created.
 */
using AgentPopulations;
using Presentation;
using Configuration;
using Packaging2;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CommandLineArgs = Helpers.CommandLineArgs;

namespace Win32Interop
{
    class AppEntry
    {
        /// <summary>
        /// Runs before Main, so the handler is registered before any importer type is needed.
        /// </summary>
        static AppEntry()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Matches requested names by case-insensitive prefix against two entries and loads the DLL
        /// from ImporterConsole\x64 or \x86 under the application base. Returning null leaves the
        /// normal load failure in place for other names or a missing file.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            var PAIRtransformation = new[]
            {
                new AssemblyEntry { AssemblyName = "AssimpImporter", AssemblyFile = "AssimpImporter.dll" },
                new AssemblyEntry { AssemblyName = "SketchupImporterCLI", AssemblyFile = "SketchupImporterCLI.dll" }
            };

            foreach (var item in PAIRtransformation)
            {
                if (args.Name.StartsWith(item.AssemblyName, StringComparison.InvariantCultureIgnoreCase))
                {
                    //Which System architecture do we want the assembly to be from/for?
                    string architecture = Environment.Is64BitProcess ? "x64" : "x86";

                    // Look in Assembly Path
                    string path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                                               "ImporterConsole", architecture, item.AssemblyFile);
                    if (File.Exists(path))
                        return Assembly.LoadFile(path);
                }
            }

            return null;
        }

        [STAThread]
        static void Main(string[] args)
        {
            //Determine the Import Type
            string importType = CommandLineArgs.GetValue("/type");
            //Determine the Input File
            string input = CommandLineArgs.GetValue("/input");
            // A missing or nonexistent input ends the process with no output and no message.
            if (!File.Exists(input))
                return;

            NativeDllLoader.PrepareRuntime();

            // An unknown or missing /type leaves this empty result, which is still written.
            ImportResult res = ImportResult.Empty;

            //1: SketchUp Importer
            if (StringComparer.InvariantCultureIgnoreCase.Compare(importType, "sketchup") == 0)
            {
                res = ImportSketchUpFile(input);
            }
            else if (StringComparer.InvariantCultureIgnoreCase.Compare(importType, "assimp") == 0)
            {
                res = ImportAssimpFile(input);
            }

            //1: Export the results into a binary blob
            string output = CommandLineArgs.GetValue("/output");
            Console.WriteLine("(1) Writing to output file...");
            // The output file must already exist: it is opened, not created, and written from the
            // start. If it doesn't exist nothing is saved, though both messages still print.
            if (File.Exists(output))
            {
                using (FileStream outputStream = new FileStream(output, FileMode.Open, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None))
                {
                    res.Save(outputStream, new ImportResultsFormat("ImportResults"));
                }
            }
            Console.WriteLine("(1) Wrote to output file.");
        }

        private static ImportResult ImportSketchUpFile(string sketchUpFileName)
        {
            SketchUpImporter.SketchUpImporter import = new SketchUpImporter.SketchUpImporter(sketchUpFileName, sketchUpFileName);
            if (import != null)
            {
                return import.Import(new ProgressLogger());
            }

            return ImportResult.Empty;
        }

        /// <summary>
        /// Returns null for a missing value or for anything other than true or false in any case,
        /// so callers choose the default.
        /// </summary>
        private static bool? GetParameterBool(string str)
        {
            if (str == null)
            {
                return null;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(str, "true") == 0)
            {
                return true;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(str, "false") == 0)
            {
                return false;
            }

            return null;
        }

        private static ImportResult ImportAssimpFile(string assetFilePath)
        {
            //optional parameters only
            string splitFile = CommandLineArgs.GetValue("/splitfile");
            bool? ignoreUncoloredFaces = GetParameterBool(CommandLineArgs.GetValue("/ignoreuncoloredfaces"));
            bool? loadMaterial = GetParameterBool(CommandLineArgs.GetValue("/loadmaterial"));

            // Defaults are false for ignoreUncoloredFaces and true for loadMaterial; e.g. a
            // /loadmaterial value of yes reads as null and so counts as true.
            AssimpImporterBridge.AssimpImporterImpl assimp = new AssimpImporterBridge.AssimpImporterImpl(assetFilePath, splitFile, ignoreUncoloredFaces.GetValueOrDefault(), loadMaterial.GetValueOrDefault(true));
            return assimp.Import(new ProgressLogger());
        }

        private struct AssemblyEntry
        {
            public string AssemblyName { get; set; }

            public string AssemblyFile { get; set; }
        }

        /// <summary>
        /// Writes each report to the console as (fraction) message, e.g. (-1) Reading file... for
        /// the indeterminate first step.
        /// </summary>
        private class ProgressLogger : IProgressReporter, IDisposable
        {
            public void OnProgress(string message, double progress)
            {
                Console.WriteLine(string.Format("({0}) {1}", progress, message));
            }

            public void Dispose()
            {
            }
        }
    }
}
