using System.IO.Compression;
using GalteZa;
using Xunit;

namespace IxriZo.Tests;

public class HostStartTests
{
    [Fact]
    public void The_host_serves_scripts_over_tcp_on_the_loopback_address()
    {
        using var host = ScriptHost.OverTcp();
        var id = host.Runner.PrepareStepScript(Path.Combine(AppContext.BaseDirectory, "Scripts", "step.py"));
        var context = new StepContext();

        var result = host.Runner.RunStepScript(id, new PropertyReaders(("Rate", 4.0)), context);

        Assert.Equal(ExitType.AlternateExit, result.Result);
        Assert.Equal(8.0, context.ReturnValue);
    }

    [Fact]
    public void Verify_passes_only_where_the_embedded_python_library_is_laid_out_beside_the_host()
    {
        // An install laid out as on Windows: the host's files and EmbeddedPython/3.12.3-amd64/python312.zip.
        var install = Path.Combine(Path.GetTempPath(), "ixrizo-" + Path.GetRandomFileName());
        var hostFolder = Path.GetDirectoryName(HostProcess.HostDll)!;
        Directory.CreateDirectory(install);
        foreach (var file in Directory.GetFiles(hostFolder))
        {
            File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
        }

        try
        {
            using (var bare = new HostProcess(Path.Combine(install, "IxriZo.dll"), "--verify"))
            {
                // Main's -1, as an 8-bit exit status.
                Assert.Equal(255, bare.WaitForExit(TimeSpan.FromMinutes(1)));
                Assert.DoesNotContain("EXECUTION VERIFIED", bare.Output);
            }

            var pythonFolder = Path.Combine(install, "EmbeddedPython", "3.12.3-amd64");
            Directory.CreateDirectory(pythonFolder);
            ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "Scripts"), Path.Combine(pythonFolder, "python312.zip"));

            using (var laidOut = new HostProcess(Path.Combine(install, "IxriZo.dll"), "--verify"))
            {
                Assert.Equal(0, laidOut.WaitForExit(TimeSpan.FromMinutes(1)));
                Assert.Contains("EXECUTION VERIFIED", laidOut.Output);
            }
        }
        finally
        {
            Directory.Delete(install, recursive: true);
        }
    }
}
