extern alias DorvetecApp;

using System;
using System.Diagnostics;
using System.IO;
using DorvetecApp::AgentPopulations;
using DorvetecApp::AgentStatistics;
using DorvetecApp::Packaging2;
using Xunit;

namespace Dorvetec.Tests.Importer
{
    /// <summary>
    /// Runs the 3D importer console as the App's ConsoleImporter does (DorvetecImporterConsole64.exe beside the App,
    /// the quoted input and output switches, the type options, an existing output file) and reads back what it
    /// wrote as ConsoleImporter does, through ImportResult.Load with the ImportResults package format.
    /// </summary>
    public class ImporterConsoleTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "importer-" + Guid.NewGuid().ToString("N"));

        public ImporterConsoleTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static string ConsolePath()
        {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = bin;
            while (root != null && !File.Exists(Path.Combine(root.FullName, "Dorvetec.sln")))
                root = root.Parent;
            Assert.NotNull(root);
            return Path.Combine(root.FullName, "013_App", "bin", bin.Name, "DorvetecImporterConsole64.exe");
        }

        /// <summary>Runs the console on the input with the options and returns its exit code and the file it was given.</summary>
        (int ExitCode, string Output) Run(string input, string options)
        {
            string output = Path.Combine(dir, "result.zip");
            File.WriteAllBytes(output, new byte[0]);
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"/input:{1}\" \"/output:{2}\" {3}", ConsolePath(), input, output, options))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        static ImportResult Read(string output)
        {
            ImportResult result = ImportResult.Empty;
            using (var stream = File.OpenRead(output))
                Assert.True(result.Load(stream, new ImportResultsFormat("ImportResults"), new ModelContext()));
            return result;
        }

        [Fact]
        public void An_obj_file_is_imported_into_the_result_the_App_reads_back()
        {
            string input = Path.Combine(dir, "quad.obj");
            File.WriteAllText(input, "mtllib quad.mtl\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nusemtl red\nf 1 2 3 4\n");
            File.WriteAllText(Path.Combine(dir, "quad.mtl"), "newmtl red\nKd 1 0 0\n");

            var run = Run(input, "/type:assimp /ignoreuncoloredfaces:False /loadmaterial:True");

            Assert.Equal(0, run.ExitCode);
            ImportResult result = Read(run.Output);
            Assert.Null(result.ErrorText);
            Assert.Equal("quad.obj", result.Name);
            var piece = Assert.Single(result.Data.Buffers);
            Assert.Equal(6, piece.Vertices.Count);
            Assert.Equal(new ushort[] { 0, 1, 2, 3, 4, 5 }, piece.Indices);
            Assert.Equal(1.0, piece.Vertices[0].Color.r);
            Assert.Equal(0.0, piece.Vertices[0].Color.g);
            Assert.Equal(1.0, piece.Vertices[0].Normal.z);
        }

        [Theory]
        [InlineData("model.skp", "/type:sketchup")]
        [InlineData("model.fbx", "/type:assimp")]
        public void A_file_the_importer_cannot_read_comes_back_as_an_error_result(string name, string options)
        {
            string input = Path.Combine(dir, name);
            File.WriteAllText(input, "not a model");

            var run = Run(input, options);

            Assert.Equal(0, run.ExitCode);
            ImportResult result = Read(run.Output);
            Assert.False(string.IsNullOrEmpty(result.ErrorText));
            Assert.Null(result.Data);
        }

        [Fact]
        public void A_missing_input_file_ends_the_console_without_writing_the_output()
        {
            var run = Run(Path.Combine(dir, "missing.obj"), "/type:assimp");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(0, new FileInfo(run.Output).Length);
        }
    }
}
