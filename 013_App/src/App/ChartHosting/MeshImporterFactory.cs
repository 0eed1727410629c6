/*
 * Registers the "mesh" extension as a source of importers. Each requested file gets a new
 * OgreMeshImporter that receives the plugin getter, so the plugin is fetched only when that
 * importer's Import runs. The options prompt is ignored.
 */
using System;
using OgreBindingInterfaces;
using AgentPopulations;

namespace App.ChartHosting
{
	internal class MeshImporterFactory : IImporterInfo
	{
		#region Member Data
		
		private readonly Func<IOgrePlugin>						mPluginGetter;

		#endregion
		
		public MeshImporterFactory( Func<IOgrePlugin> aPluginGetter )
		{
			mPluginGetter = aPluginGetter;
		}

		#region IImporterInfo Implementation

		public string[] FileExtensions => new[] { "mesh" };

		public string FileDescription => "Ogre Mesh File";

		public IGraphicsImporter CreateImporterFor(string aFilename, IImportOptionsPrompt aOptionsPrompt)
		{
			return new OgreMeshImporter( aFilename, mPluginGetter );
		}
		
		#endregion
	}
}
