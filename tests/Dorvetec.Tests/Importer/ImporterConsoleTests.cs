extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DorvetecApp::AgentPopulations;
using DorvetecApp::AgentStatistics;
using DorvetecApp::Presentation;
using DorvetecApp::Timeline;
using Xunit;

namespace Dorvetec.Tests.Importer
{
    /// <summary>
    /// Imports through the App's ConsoleImporter, which starts DorvetecImporterConsole64.exe from beside the App (the
    /// build copies it beside the tests' App) and reads back the import result it writes.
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

        class Progress : IProgressReporter
        {
            public void OnProgress(string message, double fraction) { }

            public void Dispose() { }
        }

        /// <summary>Imports the file as the App does, on a thread with a synchronization context to report progress to.</summary>
        static ImportResult Import(string input, string options)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                return new ConsoleImporter(new ModelContext(), input, options).Import(new Progress());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void An_obj_file_is_imported_through_the_importer_console()
        {
            string input = Path.Combine(dir, "quad.obj");
            File.WriteAllText(input, "mtllib quad.mtl\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nusemtl red\nf 1 2 3 4\n");
            File.WriteAllText(Path.Combine(dir, "quad.mtl"), "newmtl red\nKd 1 0 0\n");

            ImportResult result = Import(input, "/type:assimp /ignoreuncoloredfaces:False /loadmaterial:True");

            Assert.Null(result.ErrorText);
            Assert.Equal("quad.obj", result.Name);
            var piece = Assert.Single(result.Data.Buffers);
            Assert.Equal(6, piece.Vertices.Count);
            Assert.Equal(new ushort[] { 0, 1, 2, 3, 4, 5 }, piece.Indices);
            Assert.Equal(1.0, piece.Vertices[0].Color.r);
            Assert.Equal(0.0, piece.Vertices[0].Color.g);
            Assert.Equal(1.0, piece.Vertices[0].Normal.z);
        }

        [Fact]
        public void Two_materials_whose_pieces_together_pass_the_16_bit_index_range_come_back_as_two_buffers()
        {
            string input = Path.Combine(dir, "large.obj");
            var obj = new StringBuilder("mtllib large.mtl\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\n");
            foreach (var (material, quads) in new[] { ("red", 5000), ("green", 6000) })
            {
                obj.Append("usemtl ").Append(material).Append('\n');
                for (int i = 0; i < quads; i++)
                    obj.Append("f 1 2 3 4\n");
            }
            File.WriteAllText(input, obj.ToString());
            File.WriteAllText(Path.Combine(dir, "large.mtl"), "newmtl red\nKd 1 0 0\nnewmtl green\nKd 0 1 0\n");

            ImportResult result = Import(input, "/type:assimp /ignoreuncoloredfaces:False /loadmaterial:True");

            Assert.Null(result.ErrorText);
            Assert.Equal(new[] { 30000, 36000 }, result.Data.Buffers.Select(piece => piece.Vertices.Count).ToArray());
        }

        [Theory]
        [InlineData("model.skp", "/type:sketchup")]
        [InlineData("model.fbx", "/type:assimp")]
        public void A_file_the_importer_cannot_read_comes_back_as_an_error_result(string name, string options)
        {
            string input = Path.Combine(dir, name);
            File.WriteAllText(input, "not a model");

            ImportResult result = Import(input, options);

            Assert.False(string.IsNullOrEmpty(result.ErrorText));
            Assert.Null(result.Data);
        }

        [Fact]
        public void A_missing_input_file_ends_the_console_without_a_result_to_read()
        {
            ImportResult result = Import(Path.Combine(dir, "missing.obj"), "/type:assimp");

            Assert.StartsWith("Could not read from file", result.ErrorText);
            Assert.Null(result.Data);
        }
    }
}
