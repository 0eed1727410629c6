/*
 * Reads an Ogre mesh file through the plugin's mesh reader and turns it into a PenStyle made of
 * geometry buffers plus an optional skeleton. Import centres the model on its bounding box in x
 * and z and lifts it so the box minimum sits at y zero. The same offset is applied to every vertex
 * and to each root bone's binding pose. Each submesh becomes a buffer; 32-bit index lists are
 * split into buffers with 16-bit indices. Textures are looked up beside the mesh file and cached
 * for one import. A built model is kept and returned by later calls without rereading; after a
 * failure the model stays null, so the next call reads the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OgreBindingInterfaces;
using AldaLix;
using AgentPopulations;
using AgentModel;
using Displays;
using Presentation;

namespace App.ChartHosting
{
	internal class OgreMeshImporter : IGraphicsImporter
	{
		#region Member Data

		private string										mSourceFilename;
		/// <summary>
		/// Null until a read succeeds. Once set, Import returns it without touching the file.
		/// </summary>
		private PenStyle?									mModel;
		private readonly Func<IOgrePlugin>					mPluginGetter;
		private Action										mDoEventsAction;
		/// <summary>
		/// Keyed by the full texture path, so submeshes that share a texture share one material.
		/// Cleared at the start of every Import, even when the model is already cached.
		/// </summary>
		private readonly Dictionary<string, MaterialBase>	mMaterialCache = new Dictionary<string, MaterialBase>();
		
		#endregion

		public OgreMeshImporter( string aFilename, Func<IOgrePlugin> aPluginGetter )
		{
			mSourceFilename = aFilename;
			mPluginGetter = aPluginGetter;
		}

		#region IGraphicsImporter Implementation

		public Action DoEventsAction
		{
			get => mDoEventsAction;
			set => mDoEventsAction = value;
		}

		public ImportResult Import( IProgressReporter aProgress )
		{
			mMaterialCache.Clear();
			
			if( mModel == null )
			{
				try
				{
					// The reader is disposed once the model is built, or when reading throws.
					using( IOgreMeshReader aReader = mPluginGetter().CreateMeshReader( mSourceFilename ))
					{
						var meshData = new List<Displays.GeometryBuffer>();

						List<ushort> skeletonBoneHierarchy = new();
						List<string> skeletonBoneNames	   = new();
						List<SkeletonBonePosition> skeletonBindingPose = new();
						List<AnimationClip> skeletonAnimations = new();

						// Each skeleton part is optional. A null part from the reader leaves its
						// list empty, and an empty hierarchy means no Skeleton is built.
						if( aReader.SkeletonBoneHierarchy != null )
							skeletonBoneHierarchy.AddRange( aReader.SkeletonBoneHierarchy );
						
						if( aReader.SkeletonBoneNames != null )
							skeletonBoneNames.AddRange( aReader.SkeletonBoneNames );

						if( aReader.SkeletonBindingPose != null )
							skeletonBindingPose.AddRange( aReader.SkeletonBindingPose.Select( meshPose => new SkeletonBonePosition()
								{ Position = meshPose.Position, Orientation = meshPose.Orientation } ));

						if( aReader.Animations != null )
							skeletonAnimations.AddRange( aReader.Animations.Select( animation => new AnimationClip( animation.Name, animation.Length,
																																  animation.Frames.Select( f => new SkeletonAnimationFrame()
																																  {
																																	  Time 		   = f.Time,
																																	  Positions    = f.BoneLocations.Select( l => new SkeletonBonePosition() { Position = l.Position, Orientation = l.Orientation } ).ToArray(),
																																	  PositionsUsed = f.BoneLocationsUsed
																																  } ))));
						IEnumerable<IOgreSubMesh> subMeshes	 = aReader.GetSubMeshes();
						// Example: a box from (-2,1,4) to (2,3,8) has centre (0,2,6), so the
						// offset is (0,-1,-6). That puts the model's lowest point at y 0 and its
						// centre at x 0, z 0.
						Vector3 fullCenterTranslate = new Vector3( -aReader.BoundingBox.Center.x,
																   -aReader.BoundingBox.Minimum.y,
																   -aReader.BoundingBox.Center.z );

						foreach( IOgreSubMesh subMesh in subMeshes )
							aggregateSubMeshes( aReader, subMesh, fullCenterTranslate, meshData );

						// Fix up the skeleton bone binding poses to include the centering offset
						Skeleton? skeleton = null;
						if( skeletonBoneHierarchy.Count > 0 )
						{
							var hierarchy = skeletonBoneHierarchy.ToArray();
							var boneNames = skeletonBoneNames.ToArray();
							// Binding poses are indexed by hierarchy position, so the reader must
							// supply at least as many poses as hierarchy entries.
							var bonePoses = skeletonBindingPose.ToArray();

							// Only adjust poses for root bones (hierarchy value == 65535)
							for( int i = 0; i < hierarchy.Length; i++ )
							{
								// Only entries equal to 65535 get the centring offset. Every other
								// pose is left as read.
								if( hierarchy[i] == 65535 )
								{
									var pose = bonePoses[i];
									pose.Position += fullCenterTranslate;
									bonePoses[i] = pose;
								}
							}
							skeleton = new Skeleton( hierarchy, boneNames, bonePoses, skeletonAnimations.ToArray() );
						}

						mModel = new PenStyle( meshData, skeleton );
					}
				}
				catch
				{
					mModel = null;
				}
			}

			return new ImportResult( mModel, Path.GetFileNameWithoutExtension( mSourceFilename ), null );
		}
		#endregion
		#region Implementation

		/// <summary>
		/// Replaces the last buffer in aMeshData, which holds the vertices but no indices, with
		/// buffers of at most 65535 vertices each. Each triangle whose three vertices fall in the
		/// same block goes to that block's buffer, rebased to 16 bits. Triangles that straddle
		/// blocks go into one extra buffer holding only the vertices they use. If that buffer still
		/// has more than 65535 vertices, the method calls itself on it.
		/// </summary>
		private void aggregateGeometrySplitMaxIndex( List<Displays.GeometryBuffer> aMeshData, List<uint> aIndices )
		{
			const int maxIndicesPerGrouping = 65535;

			var lastMesh = aMeshData[ aMeshData.Count-1 ];
			var verts	 = lastMesh.Vertices;
			// Rounds up. For example, 140000 vertices give 2 full blocks plus 1 partial block, so
			// 3 buffers.
			int numMeshes = verts.Count / maxIndicesPerGrouping + ( ( verts.Count % maxIndicesPerGrouping ) != 0 ? 1 : 0 );
			List<ushort>[] subsetIndices = new List<ushort>[ numMeshes ];

			// Segregate indices only associated with a single submesh vertex group. Assume any indices which are referenced
			// across a group boundary are not already grouped.
			var ungroupedIndices = new List<uint>();
			for( int index=0; index < aIndices.Count; index += 3 )
			{
				// Block number of each corner. Triangle (65540, 65541, 65600) lies wholly in block
				// 1 and is stored as (5, 6, 65). Triangle (10, 70000, 70001) spans blocks 0 and 1,
				// so it is ungrouped.
				uint v1  = aIndices[ index + 0 ] / maxIndicesPerGrouping;
				uint v2  = aIndices[ index + 1 ] / maxIndicesPerGrouping;
				uint v3  = aIndices[ index + 2 ] / maxIndicesPerGrouping;
				if( v1 == v2 && v2 == v3 )
				{
					// A block that receives no triangle keeps a null Indices list.
					if( subsetIndices[ v1 ] == null )
						subsetIndices[ v1 ] = new List<ushort>();
					uint groupBase = v1 * maxIndicesPerGrouping;
					subsetIndices[v1].AddRange( new[] { (ushort) ( aIndices[index + 0] - groupBase ),
														(ushort) ( aIndices[index + 1] - groupBase ),
														(ushort) ( aIndices[index + 2] - groupBase ) });
				}
				else
					ungroupedIndices.AddRange( new[] { aIndices[ index+0 ], aIndices[ index+1 ], aIndices[ index+2 ] } );
			}

			// How many vertices to skip over for each grouping/pulling off
			int skip = 0;
			// The first block overwrites the original last buffer and later blocks follow it. The
			// while loop grows the list so that index exists before it is assigned.
			int newMeshIndex = aMeshData.Count - 1;
			for( int i=0; i < numMeshes; i++ )
			{
				List<PNTCVert> positions = new();
				// The last block takes the remainder: with 140000 vertices, block 2 starts at
				// 131070 and holds 8930 vertices.
				positions.AddRange(verts.Skip(skip).Take(Math.Min(verts.Count - skip, maxIndicesPerGrouping)));

				var mesh = new Displays.GeometryBuffer( null )
				{
					Vertices = positions,
					SkeletalVertices = lastMesh.SkeletalVertices?.Skip( skip ).Take( positions.Count ).ToList(),
					Indices	 = subsetIndices[ i ],
					Material = lastMesh.Material
				};
				while( newMeshIndex >= aMeshData.Count )
					aMeshData.Add( new Displays.GeometryBuffer( null ) );
				aMeshData[ newMeshIndex ] = mesh;
				skip += maxIndicesPerGrouping;
				++newMeshIndex;
			}

			// Re-index any submesh indices that span across vertex group subsets
			if( ungroupedIndices.Count > 0 )
			{
				// Vertices are renumbered in order of first use. For example, ungrouped indices
				// 10, 70000, 70001, 70000 become 0, 1, 2, 1, and newVerts holds vertices 10, 70000
				// and 70001.
				uint nextRunningIndex = 0;
				var newVerts = new List<PNTCVert>();
				var newIndices = new List<uint>();
				var oldToNewMap = new Dictionary<uint, uint>();
				for( int i = 0; i < ungroupedIndices.Count; ++i )
				{
					uint oldIndex = ungroupedIndices[i];
					if( !oldToNewMap.ContainsKey( oldIndex ))
					{
						oldToNewMap[ oldIndex ] = nextRunningIndex;
						newVerts.Add( verts[ (int) oldIndex ] );
						++nextRunningIndex;
					}
					newIndices.Add( oldToNewMap[ oldIndex ] );
				}

				var skelVerts = lastMesh.SkeletalVertices?.ToList();
				var subMesh = new Displays.GeometryBuffer( null )
				{
					Vertices = newVerts,
					SkeletalVertices = skelVerts?.Count > 0 ? oldToNewMap.OrderBy( p => p.Value ).Select( p => skelVerts[ (int) p.Key ] ).ToList() : skelVerts,
					Indices	 = new List<ushort>(),
					Material = lastMesh.Material,
				};
				aMeshData.Add( subMesh );

				// If we still have too many indices, recursively split mesh again!
				if( newVerts.Count > maxIndicesPerGrouping )
					aggregateGeometrySplitMaxIndex( aMeshData, newIndices );
				else
				{
					// With 65535 vertices or fewer, every new index is at most 65534 and fits in a
					// ushort.
					foreach( var newIndex in newIndices )
						subMesh.Indices.Add( (ushort)newIndex );
				}
			}
		}


		/// <summary>
		/// Resolves the texture relative to the mesh file's folder. A missing file yields null and
		/// is not cached, so it is checked again on the next lookup.
		/// </summary>
		private MaterialBase? loadSubMeshMaterial( string aTextureName )
		{
			string texFile = Path.Combine(Path.GetDirectoryName(mSourceFilename), aTextureName);
			string texName = Path.GetFileNameWithoutExtension(texFile);

			MaterialBase? theMaterial;
			if( mMaterialCache.TryGetValue( texFile, out theMaterial ))
				return theMaterial;

			if( File.Exists(texFile) )
				theMaterial = new FileTextureMaterial( texFile, texName );

			if( theMaterial != null )
				mMaterialCache[ texFile ] = theMaterial;
			return theMaterial;
		}

		
		/// <summary>
		/// Builds one buffer per submesh, with vertices already shifted by the centring offset.
		/// Short indices are used as they are. Wider indices are added as an empty-index buffer and
		/// then handed to the splitter.
		/// </summary>
		private void aggregateSubMeshes( IOgreMeshReader aReader, IOgreSubMesh aSubMesh, Vector3 aCenterTranslate, List<Displays.GeometryBuffer> aMeshData )
		{
			var subMeshVerts = aSubMesh.GetVertices( aCenterTranslate );

			MaterialBase? material = null;

			string? textureName = aSubMesh.TextureMaterialName;

			if( textureName != null )
				material = loadSubMeshMaterial( textureName );
			
			if( aSubMesh.IsShortIndices )
			{
				var faceIndeces = aSubMesh.GetShortIndices(); // Should be indices for triangle face vertices
				var mesh = new Displays.GeometryBuffer( null )
				{
					Vertices			  = subMeshVerts.Vertices,
					SkeletalVertices	  = subMeshVerts.SkeletalVertices,
					Indices				  = faceIndeces,
					Material			  = material,
				};

				aMeshData.Add( mesh );
			}
			else
			{
				var faceIndeces = aSubMesh.GetIndices(); // Should be indices for triangle face vertices
				var mesh = new Displays.GeometryBuffer( null )
				{
					Vertices		    = subMeshVerts.Vertices,
					SkeletalVertices	= subMeshVerts.SkeletalVertices,
					Indices				= new List<ushort>(),
					Material            = material,
				};

				aMeshData.Add( mesh );
				
				// The splitter works on the last buffer in the list, so this call must come right
				// after the Add above.
				aggregateGeometrySplitMaxIndex( aMeshData, faceIndeces );
			}
		}

		#endregion
	}
}
