/*
 * Declares one importer type per 3D file format, each a thin subclass of AssimpImporterBase that
 * supplies only the extensions it claims and a readable description. Every constructor forwards
 * the ModelContext to the base unchanged, and no class overrides anything else, so all loading
 * behavior is inherited. Adding a format means adding another subclass of the same shape with its
 * own extension list and description.
 */
namespace App.Elements2
{
	using global::AgentStatistics;
	using global::App.Experimentation;
	
	internal class ColladaFileType : AssimpImporterBase
	{
		public ColladaFileType( ModelContext context )
			: base( context )
		{
		}

		/// <summary>
		/// Extensions are listed in lower case without a leading dot, and the expression body
		/// builds a fresh array on every read, so a caller that edits the returned array changes
		/// nothing here.
		/// </summary>
		public override string[] FileExtensions => new string[] { "dae" };

		public override string FileDescription => "Collada Files";
	}

	internal class ThreeDsFileType : AssimpImporterBase
	{
		public ThreeDsFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "3ds" };

		public override string FileDescription => "3DS Max Files";
	}

	internal class PlyFileType : AssimpImporterBase
	{
		public PlyFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "ply" };

		public override string FileDescription => "Stanford Polygon Files";
	}

	internal class LightWaveFileType : AssimpImporterBase
	{
		public LightWaveFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "lwo" };

		public override string FileDescription => "LightWave Files";
	}

	internal class StlFileType : AssimpImporterBase
	{
		public StlFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "stl" };

		public override string FileDescription => "Stereolithography Files";
	}

	internal class Ac3dFileType : AssimpImporterBase
	{
		public Ac3dFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "ac" };

		public override string FileDescription => "AC3D Files";
	}

	internal class Milkshape3dFileType : AssimpImporterBase
	{
		public Milkshape3dFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "ms3d" };

		public override string FileDescription => "Milkshape 3D Files";
	}

	internal class FbxFileType : AssimpImporterBase
	{
		public FbxFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "fbx" };

		public override string FileDescription => "FBX Files";
	}

	internal class BlenderFileType : AssimpImporterBase
	{
		public BlenderFileType( ModelContext context )
			: base( context )
		{
		}

		public override string[] FileExtensions => new string[] { "blend" };

		public override string FileDescription => "Blender Files";
	}

	internal class StepFileType : AssimpImporterBase
	{
		public StepFileType( ModelContext context )
			: base( context )
		{
		}

		/// <summary>
		/// One type claims four extensions under a single description, so a file ending in any of
		/// ifc, ifczip, stp or step is handled by this class.
		/// </summary>
		public override string[] FileExtensions => new string[] { "ifc", "ifczip", "stp", "step" };

		public override string FileDescription => "STEP Files";
	}

	internal class GltfFileType : AssimpImporterBase
	{
		public GltfFileType( ModelContext context )
			: base( context )
		{
		}

		/// <summary>
		/// Two extensions, the text and binary forms of the same format, share one type and one
		/// description.
		/// </summary>
		public override string[] FileExtensions => new string[] { "gltf", "glb" };

		public override string FileDescription => "glTF Files";
	}
}
