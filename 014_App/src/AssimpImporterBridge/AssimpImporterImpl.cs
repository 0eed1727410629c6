/*
 * Turns a 3D model file into an ImportResult. An external importer reads the file into geometry
 * pieces and optional skeleton data. Pieces are grouped by their six texture map file names so
 * each group gets one material, and each group is packed into GeometryBuffers that stay below the
 * 16-bit index limit. The buffers, plus a Skeleton when animations exist, are wrapped in a
 * PenStyle. The progress reporter, if given, is told only once, at 0, before reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentPopulations;
using Presentation;
using Displays;
using AldaLix;
using AgentModel;
using App.Tokens;

namespace AssimpImporterBridge
{
	internal class AssimpImporterImpl : IGraphicsImporter
	{
		private string m_sFileName;
		private string m_sSplitFile;
		private bool m_bIgnoreUncoloredFaces;
		private bool m_bLoadMaterial;

		#region Ctor
		public AssimpImporterImpl(string fileName, string splitFile, bool bIgnoreUncoloredFaces, bool bLoadMaterial)
		{
			this.m_sFileName = fileName;
			this.m_sSplitFile = splitFile;
			this.m_bIgnoreUncoloredFaces = bIgnoreUncoloredFaces;
			this.m_bLoadMaterial = bLoadMaterial;
		}
		#endregion Ctor

		System.Action doEventsAction;
		public System.Action DoEventsAction
		{
			get { return doEventsAction; }
			set { doEventsAction = value; }
		}

		/// <summary>
		/// Failures come back as results rather than exceptions: a non-empty importer error is
		/// passed through unchanged, and a null piece list becomes a fixed message.
		/// </summary>
		public ImportResult Import(IProgressReporter progressNotify)
		{
			if (progressNotify != null)
				progressNotify.OnProgress("Reading file...", 0);
			// The importer receives the inverse of the load-material flag, and the split file path
			// as its third argument.
			AssimpImporter.AssimpGeometryImport result = new AssimpImporter.AssimpImporter(this.m_sFileName, this.m_bIgnoreUncoloredFaces, this.m_sSplitFile, !this.m_bLoadMaterial).Import();
			if (!String.IsNullOrEmpty(result.Error))
			{
				return ImportResult.WithError(result.Error);
			}
			if(result.Pieces == null)
			{
				return ImportResult.WithError("Could not resolve any content for this 3d model.");
			}
			Dictionary<string, MaterialBase> materialDict = new Dictionary<string, MaterialBase>();
			// Pieces whose six map file names all match share one group; two pieces with the same
			// bitmap but different normal maps fall into separate groups and each get their own
			// material.
			var geometries = result.Pieces.GroupBy(p => $"{p.BitmapFileName}::{p.NormalMapFileName}::{p.RoughnessMapFileName}::{p.MetalnessMapFileName}::{p.AmbientOcclusionMapFileName}::{p.DisplacementMapFileName}").SelectMany(p => BuildGroupGeometry(p, materialDict)).ToList();
			Skeleton anim = null;
			// A skeleton is built only when at least one animation exists, so skeleton data
			// without animations leaves anim null.
			if(result.SkeletonInformation != null && result.SkeletonInformation.Animations != null && result.SkeletonInformation.Animations.Count > 0)
			{
				anim = new Skeleton(result.SkeletonInformation.BoneHierarchy, result.SkeletonInformation.BoneNames, result.SkeletonInformation.BindingPose, result.SkeletonInformation.Animations.Select(a => { var clip = new AnimationClip(a.Name, a.TimeInSeconds, a.Frames); clip.SetDistance(a.DistanceInMeters); return clip; }).ToArray());
			}
			PenStyle o = new PenStyle(geometries, anim);
			return new ImportResult(o, System.IO.Path.GetFileName(this.m_sFileName), string.Empty)
			{
				InformationText = result.Information,
			};
		}

		/// <summary>
		/// All pieces in a group share the map names of the key, so the first piece supplies them,
		/// along with BitmapName, which is not part of the key. Without a bitmap file no material
		/// is made and the buffers carry a null material.
		/// </summary>
		private IEnumerable<GeometryBuffer> BuildGroupGeometry(IGrouping<string, AssimpImporter.AssimpGeometryPiece> group, Dictionary<string, MaterialBase> materialDict)
		{
			var pieces = group.AsEnumerable();
			var first = pieces?.FirstOrDefault();
			string bitmapFile = first?.BitmapFileName;
			string bitmapName = first?.BitmapName;
			string normalMap = first?.NormalMapFileName;
			string roughnessMap = first?.RoughnessMapFileName;
			string metalnessMap = first?.MetalnessMapFileName;
			string occlusionMap = first?.AmbientOcclusionMapFileName;
			string displacementMap = first?.DisplacementMapFileName;
			MaterialBase material = null;
			string key = $"{bitmapFile}::{normalMap}::{roughnessMap}::{metalnessMap}::{occlusionMap}::{displacementMap}";
			if (bitmapFile != null && !materialDict.TryGetValue(key, out material))
			{
				// A plain file texture is chosen when normal, roughness and metalness maps are all
				// absent; occlusion or displacement maps alone do not lead to the PBR material.
				if (normalMap == null && roughnessMap == null && metalnessMap == null)
					material = new FileTextureMaterial(bitmapFile, bitmapName ?? "Unknown");
				else
					material = PbrTextureMaterial.CreateFromFiles(bitmapName ?? "Unknown", bitmapFile, normalMap, metalnessMap, roughnessMap, occlusionMap, displacementMap);
				materialDict[bitmapFile] = material;
			}
			return ConvertMaterialAssimpToGeometry(pieces, material);
		}

		/// <summary>
		/// Splits pieces by geometry type, then by whether they have skeletal vertices (null and
		/// empty count alike), then by whether they have tangents, so each buffer mixes only one
		/// type and vertex layout. Within each split, pieces are appended to one buffer until the
		/// next would reach the ushort limit.
		/// </summary>
		private IEnumerable<GeometryBuffer> ConvertMaterialAssimpToGeometry(IEnumerable<AssimpImporter.AssimpGeometryPiece> materials, MaterialBase matType)
		{
            foreach (var group in materials.GroupBy(p => p.Type).AsEnumerable())
            {
                var skeletalGroup = group.GroupBy(p => p.SkeletalVertices?.Count > 0);
                foreach (var skl in skeletalGroup.AsEnumerable())
                {
                    var tanGroup = skl.GroupBy(p => p.Tangents?.Count > 0);
                    foreach (var tan in tanGroup)
                    {
						// Counts the vertices already in ret and is added to each incoming piece's
						// indices so they point at its vertices in the merged buffer.
						ushort index = 0;
						GeometryBuffer ret = null;
                        foreach (AssimpImporter.AssimpGeometryPiece k in tan.AsEnumerable())
                        {
                            // Example: with 60000 vertices in ret, a 6000-vertex piece gives 66000
                            // >= 65535, so ret is yielded and the piece starts a new buffer.
                            if (ret == null || ret.Vertices.Count + k.Vertices.Count >= ushort.MaxValue)
                            {
                                if (ret != null)
                                    yield return ret;
                                index = 0;
                                ret = new GeometryBuffer(null);
                                ret.Vertices = k.Vertices;
                                ret.Indices = k.Indices;
                                ret.SkeletalVertices = k.SkeletalVertices;
								ret.Tangents = k.Tangents;
                                ret.GeometryType = group.Key;
                                ret.Material = matType;
                            }
                            else
                            {
                                foreach (var v in k.Vertices)
                                    ret.Vertices.Add(v);
								if (k.Tangents != null)
									foreach (var v in k.Tangents)
                                        ret.Tangents.Add(v);
                                foreach (var idx in k.Indices)
                                    ret.Indices.Add((ushort)(idx + index));
                                if (k.SkeletalVertices != null)
                                {
                                    if (ret.SkeletalVertices == null)
                                        ret.SkeletalVertices = new List<SkeletalVert>();
                                    foreach (var v in k.SkeletalVertices)
                                        ret.SkeletalVertices.Add(new SkeletalVert()
                                        {
                                            Weight0 = v.Weight0,
                                            Weight1 = v.Weight1,
                                            Weight2 = v.Weight2,
                                            Weight3 = v.Weight3,
                                            Index0 = v.Index0,
                                            Index1 = v.Index1,
                                            Index2 = v.Index2,
                                            Index3 = v.Index3
                                        });
                                }
                            }

                            // Runs in both branches, so after a buffer is started from a piece,
                            // index equals that piece's vertex count.
                            index += (ushort)k.Vertices.Count;
                        }
                        // Emits the last, partly filled buffer of each tangent split.
                        if (ret != null)
                            yield return ret;
                    }
                }
            }
		}
	}
}
