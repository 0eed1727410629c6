/*
 * Runs the console importer for SketchUp input and passes the original name in quotes with its
 * double quotes removed; a null name gives an empty value.
 */
namespace App.Experimentation
{
	using global::AgentStatistics;
	using global::AgentPopulations;
	using global::Timeline;

	internal class SketchUpImporter : ConsoleImporter
	{
		public SketchUpImporter( ModelContext context, string fileName, string originalName )
			: base( context, fileName, "/type:sketchup \"/originalname:" + originalName?.Replace( "\"", string.Empty ) + "\"" )
		{
		}
	}
}
