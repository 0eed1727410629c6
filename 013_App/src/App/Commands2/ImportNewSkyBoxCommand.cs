/*
 * Lets the user pick an environment image and attaches it to the project as a cube skybox through
 * a history change. A .ktx file is used as it is. A .hdr, .hdri or .exr file is first converted by
 * running cmgen.exe, found in a cmgen folder beside the application's assembly, into a new
 * temporary folder, and the generated file ending in _ibl.ktx is used. The temporary folder is
 * deleted afterwards whether or not the conversion worked. Any other extension, a cancelled dialog
 * or a missing project does nothing.
 */
using System;
using System.IO;
using System.Linq;
using AgentModel;
using App.Drawing;
using App.Edits;
using App.ResourceLocations;
using App.Support2;
using Commands;
using Presentation;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that imports a new skybox and adds a change to the model properties.
    /// </summary>
    class ImportNewSkyBoxCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ImportNewSkyBoxCommand() : base(Dorvetec.Subdermal.DorvetecCommand.ImportNewSkyBox)
        {
        }

        /// <summary>
        /// The short description.
        /// </summary>
        public override string ShortDescription => LocalizedStrings.ImportNewSkyBoxCommandInfoShortDescription();

        /// <summary>
        /// The long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.ImportNewSkyBoxCommandInfoLongDescription();

        /// <summary>
        /// Command executive.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return context =>
                {
                    ProjectController controller = context.GetCommandManager().GetController();
                    FreeSpaceSteeringModel project = controller.GetProjectContext().GetProject();
                    if (project == null)
                    {
                        return;
                    }

                    // Without a host window the filename is null and nothing happens.
                    string? filename = controller.GetHostWindow()?.GetOpenFileName(FileDialogMode.Option13, FileFilterKind.Option0);
                    if (filename != null)
                    {
                        // The compare ignores case, so .KTX matches too.
                        if (string.Compare(Path.GetExtension(filename), ".ktx", true) == 0)
                        {
                            // Named after the chosen file; the last argument is false here and
                            // true for a converted file.
                            CubicSkybox localFileResource = new CubicSkybox(filename, Path.GetFileNameWithoutExtension(filename), controller.GetServices(), false);
                            // Recorded through the project history instead of being set directly
                            // on the project.
                            controller.GetProjectContext().History.AddChange(new ModelLinkUndoable(localFileResource, project, controller.ActiveRun));
                            return;
                        }
                        else if (string.Compare(Path.GetExtension(filename), ".hdr", true) == 0 ||
                            string.Compare(Path.GetExtension(filename), ".hdri", true) == 0 ||
                            string.Compare(Path.GetExtension(filename), ".exr", true) == 0)
                        {
                            string cubemapPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "cmgen\\cmgen.exe");
                            // Without the tool, the import stops with an error naming the expected
                            // path.
                            if (File.Exists(cubemapPath) == false)
                            {
                                controller.GetHostWindow()?.NotifyError(string.Format(LocalizedStrings.Error_CantFindCmgen(), cubemapPath), false);
                                return;
                            }

                            // A new directory with the prefix cubemap_ is created for each import,
                            // and the search for output below looks only inside it.
                            string outTempPath = global::App.OwnerGantt.TempFolder.Default.CreateUniqueDirectory("cubemap_");

                            // Clean up the temp directory after running the cubemap tool
                            try
                            {
                                // progress is null without a host window; using accepts null, and
                                // the check below skips reporting.
                                using (IProgressReporter progress = controller.GetHostWindow()?.CreateProgressNotification())
                                {
                                    if (progress != null)
                                    {
                                        progress.OnProgress(string.Format(LocalizedStrings.ImportingSkyBoxMessage(), Path.GetFileName(filename)), 0d);
                                    }

                                    // Both paths are quoted so that spaces in them survive; the
                                    // output goes to the temporary directory as KTX at size 1024.
                                    string args = $"-x \"{outTempPath}\" --format=ktx --size=1024 -S 1 \"{filename}\"";

                                    // Run the conversion over the hdr texture/environment map
                                    using (ExternalProcessRunner process = new ExternalProcessRunner(1, cubemapPath, args, false, ExternalProcessRunner.ProcessLaunchMode.StreamingOutput, null, null, true, false))
                                    {
                                        process.Run();
                                    }
                                }

                                // FirstOrDefault yields null when the tool produced no matching
                                // file; the null-forgiving operator changes nothing at run time,
                                // and the check follows.
                                string ktxPath = Directory.GetFiles(outTempPath).FirstOrDefault(tmpFilename => tmpFilename.EndsWith("_ibl.ktx", StringComparison.OrdinalIgnoreCase))!;

                                // No output file ends with an error naming the temporary folder;
                                // the finally block still deletes that folder.
                                if (ktxPath == null)
                                {
                                    controller.GetHostWindow()?.NotifyError(string.Format(LocalizedStrings.Error_CantFindGenerateKTX(), outTempPath), false);
                                    return;
                                }

                                // The KTX comes from the temporary folder, but the skybox takes
                                // the original file's name, so sunset.hdr becomes sunset.
                                CubicSkybox localFileResource = new CubicSkybox(ktxPath, Path.GetFileNameWithoutExtension(filename), controller.GetServices(), true);
                                controller.GetProjectContext().History.AddChange(new ModelLinkUndoable(localFileResource, project, controller.ActiveRun));
                            }
                            finally
                            {
                                // Any deletion error is swallowed, so cleanup never raises; the
                                // folder may then stay on disk.
                                try
                                {
                                    Directory.Delete(outTempPath, true);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                };
            }
        }
    }
}
