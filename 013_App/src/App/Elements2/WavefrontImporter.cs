/*
 * Offers the inherited option-prompting import for files with the obj extension, under the label
 * Wavefront Files.
 */
namespace App.Elements2;

using global::AgentStatistics;

using App.Experimentation;

class WavefrontImporter(ModelContext context) : AssimpImporterBase(context)
{
    public override string[] FileExtensions => ["obj"];
    public override string FileDescription => "Wavefront Files";
}
