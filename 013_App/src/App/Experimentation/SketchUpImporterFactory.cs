/*
 * Claims the skp extension and answers every prompt with the fixed /type:sketchup option, so
 * ImporterFactoryBase never returns null here and builds a console importer without an
 * original-name argument.
 */
namespace App.Experimentation
{
	using global::AgentPopulations;
	using global::AgentStatistics;

	internal class SketchUpImporterFactory : global::Timeline.ImporterFactoryBase
	{
		public SketchUpImporterFactory( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "skp" };

		public override string FileDescription => "SketchUp Files";

		protected override string GetAdditionalOptions( IImportOptionsPrompt prompt )
		{
			return "/type:sketchup";
		}
	}
}
