/*
 * Shows an import options prompt and turns the answers into extra import arguments that start with
 * "/type:assimp". It returns null when there is no prompt or the prompt returns false.
 */
namespace App.Experimentation;

using global::AgentStatistics;

using App.Interop;

abstract class AssimpImporterBase : global::Timeline.ImporterFactoryBase
{
    public AssimpImporterBase(ModelContext context) : base(context)
    {
    }

    protected override string GetAdditionalOptions(global::AgentPopulations.IImportOptionsPrompt prompt)
    {
        var options = new ImportOptions();
        // A missing prompt and a declined prompt both give null, not a set of default arguments.
        if (prompt != null && prompt.PromptForOptions(options))
        {
            var arguments = "/type:assimp";
            // A blank or whitespace path leaves out the splitfile switch. The whole switch is
            // quoted so that a path with spaces stays one argument.
            if (!string.IsNullOrWhiteSpace(options.SplitAnimationFile))
                arguments += $" \"/splitfile:{options.SplitAnimationFile}\"";
            // The bools are written through string formatting, for example "
            // /ignoreuncoloredfaces:False /loadmaterial:True".
            arguments += $" /ignoreuncoloredfaces:{options.IgnoreUncoloredFaces} /loadmaterial:{options.LoadMaterial}";
            return arguments;
        }
        return null;
    }
}
