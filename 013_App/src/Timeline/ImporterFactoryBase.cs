/*
 * Base for factories that pair file extensions and a description with a ConsoleImporter; the
 * subclass turns the prompt into an options string, and a null string makes CreateImporterFor
 * return null instead of an importer.
 */
namespace Timeline
{
	using global::AgentStatistics;
	using global::AgentPopulations;

	internal abstract class ImporterFactoryBase : IImporterInfo
	{
		private readonly ModelContext modelContext;

		public abstract string[] FileExtensions
		{
			get;
		}

		public abstract string FileDescription
		{
			get;
		}

		public ImporterFactoryBase( ModelContext context )
		{
			this.modelContext = context;
		}

		protected abstract string GetAdditionalOptions( IImportOptionsPrompt prompt );

		public IGraphicsImporter CreateImporterFor( string fileName, IImportOptionsPrompt prompt )
		{
			string additionalOptions = this.GetAdditionalOptions( prompt );
			if ( additionalOptions != null )
			{
				return new ConsoleImporter( this.modelContext, fileName, additionalOptions );
			}
			return null;
		}
	}
}
