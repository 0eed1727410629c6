/*
 * Converts a Skp model into render geometry. Import opens the file and calls TraverseEntities,
 * which walks groups and component instances recursively, composing each one's transform and
 * inheriting its material, and passes faces, edges, curves and images to the traversal helpers.
 * Faces are packed into shared triangle buffers per material and edges into line buffers, each
 * capped at 65535 vertices so ushort indices stay valid; images become separate textured quads.
 * Every helper grows one shared bounding box, which Import then uses to recentre the model.
 * Texture materials are written to temporary files and cached by material name for one Import
 * call, and textures that cannot be used are described in a text log returned with the result.
 */
using AgentPopulations;
using Presentation;
using Displays;
using AgentModel;
using AldaLix;
using SketchUpImporterCLI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using App.Drawing;

namespace SketchUpImporter {
  /// <summary>
  /// The constructor only stores the two names; Import does all the reading, and each call clears
  /// the texture cache and the text log.
  /// </summary>
  internal class SketchUpImporter : IGraphicsImporter {
    /// <summary>
    /// fileName is the file actually opened; origName only supplies the model name, without
    /// directory or extension.
    /// </summary>
    public SketchUpImporter(string fileName, string origName) {
      m_fileName = fileName;
      m_origName = origName;
    }

    #region IImportDispatcher Members

    public Action DoEventsAction {
      get { return m_DoEventsAction; }
      set { m_DoEventsAction = value; }
    }

    /// <summary>
    /// Returns an error result instead of throwing: a file with no faces, or any exception while
    /// reading, becomes ImportResult.WithError. progressNotify may be null.
    /// </summary>
    public ImportResult Import(IProgressReporter progressNotify) {
      // Cleared first so materials cached during an earlier Import are not matched against a new
      // file.
      m_textureToTextureData.Clear();
      try {
        if (progressNotify != null) {
          progressNotify.OnProgress("Reading file...", -1);
        }
        using(SkpModel loader = new SkpModel(m_fileName)) {
          string modelName = null;
          if (m_origName != null) {
            modelName = Path.GetFileNameWithoutExtension(m_origName);
          }

          string modelDescription = loader.Description;

          // A -90 degree turn about X, which under a right-handed rotation carries +Z onto +Y. The
          // same rotation without the scale seeds the matrix used for normals.
          Matrix4 m_defaultTransformation = new Matrix4(new Quaternion(new Radian(new Degree(-90f)), Vector3.UNIT_X));
          
          ImportTarget modelResults = new ImportTarget();
          // Receives the back sides of faces that have no back material of their own; it becomes
          // BackfaceData only if something landed in it.
          ImportTarget pickMeResults = new ImportTarget();
          // Grown by every emitted point, in final scaled coordinates, across the whole traversal.
          AxisAlignedBox meshBounds = new AxisAlignedBox();

          m_totalNumFaces = loader.NumberOfFaces;
          // Checked before traversal, so a file holding only edges or images is rejected too.
          if (m_totalNumFaces == 0) {
            return ImportResult.WithError("No faces defined in file. Dorvetec can only import triangular faces from a Sketchup file.");
          }

          this.m_textures = String.Empty;
          // Skp files are in inches.  Dorvetec is in meters (1 inch = 0.0254 meter)
          float sketchup_units_to_meters = 0.0254f;

          // The point matrix is rotation times scale, so points are scaled first and then rotated;
          // e.g. a point 100 units along the file's Z ends up 2.54 along Y.
          this.TraverseEntities(m_defaultTransformation * Matrix4.GetScale(Vector3.UNIT_SCALE * sketchup_units_to_meters), m_defaultTransformation, loader.GetEntities(), null, modelResults, pickMeResults, meshBounds, progressNotify);

          // Moves the box centre to x=0 and z=0 and its lowest point to y=0; e.g. for x bounds
          // 2..6 and a y minimum of 1, x shifts by -4 (giving -2..2) and y by -1.
          Vector3 min = new Vector3((float)-meshBounds.Center.x, (float)-meshBounds.Minimum.y, (float)-meshBounds.Center.z);

          // Both targets take the same offset so back-side geometry stays aligned with the model.
          modelResults.OffsetVertices(min);
          pickMeResults.OffsetVertices(min);

          ImportResult result = new ImportResult(new PenStyle(modelResults.Geometries), modelName, modelDescription, this.m_textures);
          if (pickMeResults.Geometries.Count > 0) {
            result.BackfaceData = new PenStyle(pickMeResults.Geometries);
          }
          return result;
        }
      }
      catch(Exception e) {
        // The full message and stack trace go to the trace log; the caller only gets the message.
        System.Diagnostics.Trace.TraceError(string.Format("EXCEPTION:\n\n{0}, {1}", e.Message, e.StackTrace));
        return ImportResult.WithError(e.Message);
      }
    }

    #endregion

    /// <summary>
    /// One output set of buffers. Triangle buffers are found by material through MaterialIndices or
    /// UntexturedIndex, and line buffers through CurrentOpenIndex; each of these indexes into
    /// Geometries and names the newest buffer of its kind, so full buffers are left behind.
    /// </summary>
    class ImportTarget {
      /// <summary>
      /// Replaces each vertex with an offset copy, in every buffer including image quads.
      /// </summary>
      public void OffsetVertices(Vector3 offset) {
        foreach(GeometryBuffer mesh in Geometries) {
          for(int i=0; i<mesh.Vertices.Count; i++) {
            mesh.Vertices[i] = mesh.Vertices[i].Offset(offset);
          }
        }
      }
      public List<GeometryBuffer> Geometries = new List<GeometryBuffer>();
      /// <summary>
      /// -1 means no line buffer has been opened yet.
      /// </summary>
      public int CurrentOpenIndex = -1;

      // shared meshes for materials to so we can do drawing-order optimizations
      public Dictionary<SkpMaterial, int> MaterialIndices = new Dictionary<SkpMaterial, int>();
      /// <summary>
      /// -1 means no buffer exists yet for faces without any material.
      /// </summary>
      public int UntexturedIndex = -1;
    }

    private enum FaceSide {
      Front,
      Back
    }
    
    /// <summary>
    /// Reads the 16 values column by column: entries 0-3 fill the first column, so entries 12-14
    /// become the translation in m03, m13 and m23. The array must hold at least 16 values.
    /// </summary>
    private Matrix4 FromSkpTransformation(double[] transformationMatrix) {
      Matrix4 transformation = new Matrix4();
      transformation.m00 = (float)transformationMatrix[0];
      transformation.m10 = (float)transformationMatrix[1];
      transformation.m20 = (float)transformationMatrix[2];
      transformation.m30 = (float)transformationMatrix[3];

      transformation.m01 = (float)transformationMatrix[4];
      transformation.m11 = (float)transformationMatrix[5];
      transformation.m21 = (float)transformationMatrix[6];
      transformation.m31 = (float)transformationMatrix[7];

      transformation.m02 = (float)transformationMatrix[8];
      transformation.m12 = (float)transformationMatrix[9];
      transformation.m22 = (float)transformationMatrix[10];
      transformation.m32 = (float)transformationMatrix[11];

      transformation.m03 = (float)transformationMatrix[12];
      transformation.m13 = (float)transformationMatrix[13];
      transformation.m23 = (float)transformationMatrix[14];
      transformation.m33 = (float)transformationMatrix[15];
      return transformation;
    }

    /// <summary>
    /// transformation maps local points to output space, and inv_transform_p3x3 is the product of
    /// the 3x3 parts of the same chain, used on normals. Each level handles groups, instances,
    /// faces, standalone edges, curve edges and then images; buffers are shared across levels, so
    /// this order decides what is appended first.
    /// </summary>
    private void TraverseEntities(Matrix4 transformation, Matrix4 inv_transform_p3x3, SkpEntities entities,
                                  SkpMaterial parentMaterial, ImportTarget results, ImportTarget pickMeResults,
                                  AxisAlignedBox meshBounds, IProgressReporter progressNotify) {
      using (SkpGroups groups = entities.GetGroups()) {
        for (int groupIndex = 0; groupIndex < groups.NumGroups(); groupIndex++) {
          // A hidden group is skipped together with everything inside it.
          if (groups.IsHidden(groupIndex).Equals(false)) {
            Matrix4 group_transform = FromSkpTransformation(groups.GetTransformationAt(groupIndex));

            // Only the 3x3 part is kept, so translation never reaches the normals.
            Matrix4 group_transform_inv = new Matrix4(group_transform.Extract3x3Matrix());
            using (SkpEntities subGroups = groups.GetEntitiesAt(groupIndex)) {
              if (subGroups != null) {
                // The child chain is parent times local, so the group's own transform acts first
                // on its points. A group's material, when set, replaces the inherited one for its
                // whole contents.
                TraverseEntities(transformation * group_transform, inv_transform_p3x3 * group_transform_inv, subGroups,
                                 groups.GetHasMaterialAt(groupIndex) ? groups.GetMaterialAt(groupIndex) : parentMaterial,
                                 results, pickMeResults, meshBounds, progressNotify);
              }
            }
          }
        }
      }

      using (SkpInstances instances = entities.GetInstances()) {
        for (int instanceIndex = 0; instanceIndex < instances.NumInstances(); instanceIndex++) {
          if (instances.IsHidden(instanceIndex).Equals(false)) {
            Matrix4 instance_transform = FromSkpTransformation(instances.GetTransformationAt(instanceIndex));

            Matrix4 instance_transform_inv = new Matrix4(instance_transform.Extract3x3Matrix());
            // Entities come from the instance's definition, so a definition placed several times
            // is traversed once per placement, each time with its own transform.
            using (SkpEntities subInstances = instances.GetDefinitionEntitiesAt(instanceIndex)) {
              if (subInstances != null) {
                TraverseEntities(transformation * instance_transform, inv_transform_p3x3 * instance_transform_inv, subInstances,
                                 instances.GetHasMaterialAt(instanceIndex) ? instances.GetMaterialAt(instanceIndex) : parentMaterial,
                                 results, pickMeResults, meshBounds, progressNotify);
              }
            }
          }
        }
      }

      using(SkpFaces faces = entities.GetFaces()) {
        for(int faceIndex=0; faceIndex<faces.NumFaces(); faceIndex++) {
          if(faces.IsHidden(faceIndex).Equals(false)) {
            using(SkpMesh mesh = faces.CreateMeshAt(faceIndex)) {
              SkpMaterial frontMaterial = faces.FrontMaterialAt(faceIndex);
              // Without a front material the face takes the inherited one, which can itself be
              // null and then selects the untextured buffer.
              if(frontMaterial == null) {
                frontMaterial = parentMaterial;
              }
              // Each face mesh is emitted twice, once per side, with the winding and normals
              // flipped for the back.
              TraverseFaceMesh(mesh, frontMaterial, FaceSide.Front, transformation, inv_transform_p3x3, results, meshBounds);

              // A back side with its own material joins the main results; otherwise it goes to
              // pickMeResults with the inherited material.
              SkpMaterial backMaterial = faces.BackMaterialAt(faceIndex);
              if(backMaterial != null) {
                TraverseFaceMesh(mesh, backMaterial, FaceSide.Back, transformation, inv_transform_p3x3, results, meshBounds);
              } else {
                // no back material, use parent
                TraverseFaceMesh(mesh, parentMaterial, FaceSide.Back, transformation, inv_transform_p3x3, pickMeResults, meshBounds);
              }
              ++m_numFacesTraversed;
              // Reports every 100 faces as a fraction of the file's total; e.g. the 300th of 1200
              // faces reports 0.25.
              if(m_numFacesTraversed % 100 == 0 && progressNotify != null) {
                progressNotify.OnProgress("Converting Model...", m_numFacesTraversed / (float)m_totalNumFaces);
              }
            }

          }
        }
      }
      using(SkpStandaloneEdges edges = entities.GetStandaloneEdges()) {
        TraverseEdges(edges, transformation, results, meshBounds);
      }
      using(SkpCurves curves = entities.GetCurves()) {
        for(int curveIndex=0; curveIndex <curves.NumCurves(); ++curveIndex) {
          // Curves with no edges are skipped before their edge list is opened.
          if(curves.GetNumEdges(curveIndex) > 0) {
            using(SkpStandaloneEdges edges = curves.GetEdges(curveIndex)) {
              TraverseEdges(edges, transformation, results, meshBounds);
            }
          }
        }
      }
      using(SkpImages images = entities.GetImages()) {
        TraverseImages(images, transformation, results, meshBounds);
      }
    }
    /// <summary>
    /// Appends each visible edge as two vertices and two indices to the open line buffer; e.g. the
    /// fourth edge in a fresh buffer gets indices 6 and 7. Normals are fixed at +Y and texture
    /// coordinates at zero; only the colour comes from the edge.
    /// </summary>
    private void TraverseEdges(SkpStandaloneEdges edges, Matrix4 transformation, ImportTarget results, AxisAlignedBox meshBounds) {
      for(int edgeIndex=0; edgeIndex<edges.NumEdges(); edgeIndex++) {
        if(edges.IsHidden(edgeIndex).Equals(false)) {
          double[] sp = edges.GetStartPoint(edgeIndex);
          double[] ep = edges.GetEndPoint(edgeIndex);

          System.Collections.Generic.IList<PNTCVert> vertices;
          int currmeshindex = results.CurrentOpenIndex;
          // A new buffer is opened when none exists or two more vertices would pass 65535, the
          // highest index a ushort holds.
          if (currmeshindex == -1 || (results.Geometries[currmeshindex].Vertices.Count + 2) > 65535)
          {
            GeometryBuffer md = new GeometryBuffer(null);
            md.GeometryType = GeometryType.LineList;
            md.Indices = new System.Collections.Generic.List<ushort>();
            md.Vertices = new System.Collections.Generic.List<PNTCVert>();
            results.Geometries.Add(md);
            currmeshindex = results.Geometries.Count - 1;
            results.CurrentOpenIndex = currmeshindex;
          }
          GeometryBuffer edgemesh = results.Geometries[currmeshindex];
          vertices = edgemesh.Vertices;
          System.Collections.Generic.IList<ushort> indices = edgemesh.Indices;

          // Indices come from the count before the pair is added, so they point at the two
          // vertices appended below.
          indices.Add((ushort)vertices.Count);
          indices.Add((ushort)(vertices.Count + 1));
          Vector3 start = transformation * new Vector3(sp[0], sp[1], sp[2]);
          Vector3 end = transformation * new Vector3(ep[0], ep[1], ep[2]);
          meshBounds.Merge(start);
          meshBounds.Merge(end);

          ColourValue color = ConvertSkpColor(edges.GetColor(edgeIndex));

          vertices.Add(new PNTCVert(start, Vector3.UNIT_Y, color, Vector2.ZERO));
          vertices.Add(new PNTCVert(end, Vector3.UNIT_Y, color, Vector2.ZERO));
        }
      }
    }

    /// <summary>
    /// Each image becomes its own two-triangle quad in a buffer of its own, outside the shared
    /// buffers and the vertex cap. Its corners span (0,0) to (width,height) in the image plane,
    /// moved by the parent chain times the image's own transform.
    /// </summary>
    private void TraverseImages(SkpImages images, Matrix4 transformation, ImportTarget results, AxisAlignedBox meshBounds) {
      for(int imageIndex=0; imageIndex<images.NumImages(); ++imageIndex) {
        Matrix4 mat = FromSkpTransformation(images.GetTransformationAt(imageIndex));
        var global_xform = transformation * mat;
        
        double[] imageSize = images.GetImageSizeAt(imageIndex);
        double width = imageSize[0];
        double height = imageSize[1];

        GeometryBuffer md = new GeometryBuffer(null);
        md.GeometryType = GeometryType.Triangles;
        md.Indices = new System.Collections.Generic.List<ushort>();
        md.Vertices = new System.Collections.Generic.List<PNTCVert>();
        md.Material = null;

        Matrix4 inverse_original = global_xform;

        Vector3 origin = inverse_original * new Vector3(0, 0, 0);
        Vector3 p1 = inverse_original * new Vector3(width, 0, 0);
        Vector3 p2 = inverse_original * new Vector3(width, height, 0);
        Vector3 p3 = inverse_original * new Vector3(0, height, 0);
        
        meshBounds.Merge(origin);
        meshBounds.Merge(p1);
        meshBounds.Merge(p2);
        meshBounds.Merge(p3);

        // Normal from the cross product of the first edge and the diagonal, both normalised; for a
        // rectangle lying in the XY plane it is +Z before transformation.
        Vector3 normal;
        Vector3 diff = p1 - origin;
        diff = diff.NormalisedCopy;
        diff = diff.CrossProduct((p2 - origin).NormalisedCopy);
        normal = diff.NormalisedCopy;

        // Texture v is 1 along the origin edge and 0 along the far edge.
        md.Vertices.Add(new PNTCVert(origin, normal, ColourValue.White, new Vector2(0, 1)));
        md.Vertices.Add(new PNTCVert(p1, normal, ColourValue.White, new Vector2(1, 1)));
        md.Vertices.Add(new PNTCVert(p2, normal, ColourValue.White, new Vector2(1, 0)));
        md.Vertices.Add(new PNTCVert(p3, normal, ColourValue.White, new Vector2(0, 0)));

        // Triangles 0-1-2 and 2-3-0 share the diagonal between the origin and p2.
        md.Indices.Add(0);
        md.Indices.Add(1);
        md.Indices.Add(2);
        md.Indices.Add(2);
        md.Indices.Add(3);
        md.Indices.Add(0);

        // The filler uint.MaxValue becomes -1 as an int, so an unusable image falls back to opaque
        // white.
        md.Material = GetTextureInfo(imageIndex, images.GetImageFileNameAt(imageIndex), images.WriteImageAtToFile, uint.MaxValue, ref m_textures);
        results.Geometries.Add(md);
      }
    }

    //generic function to create a Drawable from something with a file on disk
    private static MaterialBase GetTextureInfo<T>(T item, string origFileName, Action<T, string> fileWriter,
                                                uint fillerColor, ref string textures) {
      // Never returns null: a usable file gives a FileTextureMaterial named after the original
      // file, and every other outcome gives a ColorMaterial of fillerColor. Rejected images are
      // described in the textures text along with the path of the written file.
      string textureFileName = null;
      try {
        string tempFolder = Path.GetTempPath();
        // A GUID name in the temp folder keeps files from separate textures and runs apart; it
        // takes the original file's extension.
        string tempName = Path.Combine(tempFolder, Guid.NewGuid().ToString("N") + ".tmp");
        string extension = Path.GetExtension(origFileName);
        tempName = Path.ChangeExtension(tempName, extension);
        //write the texture to a file
        bool writeToUnknownExtension = false;
        try {
          fileWriter(item, tempName);
        }
        catch(Exception) {
          // If the writer rejects the original extension, there is one retry as .jpg; a failure
          // there reaches the outer catch and leaves no file name.
          writeToUnknownExtension = true;
        }

        if (writeToUnknownExtension) {
            tempName = Path.ChangeExtension(tempName, ".jpg");
            fileWriter(item, tempName);
        }

        textureFileName = tempName;
      }
      catch(Exception) {
        textureFileName = null;
      }

      if(textureFileName != null) {
        string origBaseName = null;

        if (origFileName != null) {
            origBaseName = Path.GetFileNameWithoutExtension(origFileName);
        }

        if (origBaseName == null) {
            // Fallback display name used when no original name is known.
            origBaseName = "SketchupTexture";
        }

        int x, y;
        string err;
        FileTextureMaterial.TryGetImageSize(textureFileName, out x, out y, out err);
        // A non-null err means the image was not accepted; its reason and the written path are
        // added to the log, and the colour fallback is used.
        if(err != null) {
          textures += string.Format("Did not use texture '{0}'\n" +
                                     "Reason: {1}\n" +
                                     "The texture was written to file '{2}'. You can choose " +
                                     "to resize it and import it separately to apply it to your symbol.\n\n", origBaseName, err, textureFileName);
        } else {
          return new FileTextureMaterial(textureFileName, origBaseName);
        }
      }
      //failed to create the texture... try to just a solid color
      return new ColorMaterial(Color.FromArgb((int)fillerColor));
    }

    // helper function to get a Drawable for a face or image
    private MaterialBase GetTextureInfo(SkpMaterial skpMaterial) {
      // Results are cached by material name, so two materials with the same name both get the
      // first one's result; blank names are never cached and are written out each time.
      System.Diagnostics.Debug.Assert(skpMaterial != null);
      string materialName = skpMaterial.Name;

      // try to reuse previously loaded textures if I can
      MaterialBase result = null;
      if(!String.IsNullOrWhiteSpace(materialName) && m_textureToTextureData.TryGetValue(materialName, out result)) {
        return result;
      }
      
      // The material's own colour is the filler when its texture cannot be used.
      result = GetTextureInfo(skpMaterial, skpMaterial.TextureFileName, (material, fileName) => skpMaterial.WriteTextureToFile(fileName), skpMaterial.Color, ref m_textures);
      // store new textures for reuse later
      if(result != null && !String.IsNullOrWhiteSpace(materialName)) {
        m_textureToTextureData[materialName] = result;
      }
      return result;
    }

    /// <summary>
    /// Tests only the top byte; e.g. 0xFF808080 gives false and 0x80808080 gives true.
    /// </summary>
    private static bool HasValidColor(uint colorValue) {
      // if it's fully transparent, ignore it
      return ((colorValue >> 24 & 255) != 255);
    }

    /// <summary>
    /// Appends one side of a face mesh to the buffer for its material, creating a buffer when none
    /// exists or when the new points would pass 65535 vertices. Indices are written before the
    /// vertices and offset by the vertex count at entry, so they refer to points appended
    /// afterwards in mesh order.
    /// </summary>
    private void TraverseFaceMesh(SkpMesh mesh,
                                   SkpMaterial currMaterial,
                                   FaceSide traverseResult,
                                   Matrix4 transformation,
                                   Matrix4 inv_transform_p3x3,
                                   ImportTarget results,
                                   AxisAlignedBox meshBounds) {
      System.Collections.Generic.IList<ushort> indices = null;
      System.Collections.Generic.IList<PNTCVert> vertices = null;
      int found_index = 0;
      bool isChosenGroupIndexValid = false;

      // A null material uses the single untextured slot instead of the dictionary.
      if (currMaterial == null) {
        found_index = results.UntexturedIndex;
        isChosenGroupIndexValid = (results.UntexturedIndex != -1);
      } else {
        isChosenGroupIndexValid = results.MaterialIndices.TryGetValue(currMaterial, out found_index);
      }

      // The cap uses the whole mesh's point count, so a face is never split across buffers; e.g. a
      // buffer at 65530 vertices takes a 5-point mesh but not a 6-point one.
      if (!isChosenGroupIndexValid || 
          (results.Geometries[found_index].Vertices.Count + mesh.NumPoints) > 65535) {
        GeometryBuffer md = new GeometryBuffer(null);
        md.Indices = new System.Collections.Generic.List<ushort>();
        md.Vertices = new System.Collections.Generic.List<PNTCVert>();
        // The buffer's material is set once, by the face that creates it: a texture, else the
        // colour when HasValidColor accepts it, else none, in which case vertices carry the
        // colour.
        if(currMaterial != null) {
          if(currMaterial.IsTexture) {
            md.Material = GetTextureInfo(currMaterial);
          } else if(HasValidColor(currMaterial.Color)) {
            md.Material = new ColorMaterial(Color.FromArgb((int)currMaterial.Color));
          }
        }

        results.Geometries.Add(md);

        found_index = results.Geometries.Count - 1;

        //update the list of known groups, since our new group isn't there yet.
        if (currMaterial != null) {
          // The map now points at the new buffer; a full one keeps its geometry but receives
          // nothing more.
          results.MaterialIndices[currMaterial] = found_index;
        } else {
          results.UntexturedIndex = found_index;
        }
      }

      GeometryBuffer currentMesh = results.Geometries[found_index];

      vertices = currentMesh.Vertices;
      indices = currentMesh.Indices;

      // These are the rows of the upper 3x3; their triple product is its determinant, which is
      // negative when the chain includes a reflection.
      Vector3 row0 = new Vector3(transformation.m00, transformation.m01, transformation.m02);
      Vector3 row1 = new Vector3(transformation.m10, transformation.m11, transformation.m12);
      Vector3 row2 = new Vector3(transformation.m20, transformation.m21, transformation.m22);
      bool mirrored = row0.CrossProduct(row1).DotProduct(row2) < 0;

      int startingIndexCount = vertices.Count;

      for (int polygonIndex = 0; polygonIndex < mesh.NumPolygons; polygonIndex++) {
          // Abs turns any negative index from the mesh into its positive value before use.
          int loc1 = Math.Abs(mesh.GetPolygonPointIndex(polygonIndex, 0));
          int loc2 = Math.Abs(mesh.GetPolygonPointIndex(polygonIndex, 1));
          int loc3 = Math.Abs(mesh.GetPolygonPointIndex(polygonIndex, 2));

        // A reflection or the back side reverses the winding by swapping the first two indices,
        // and both together cancel; e.g. points 0,1,2 become 1,0,2.
        if((mirrored && traverseResult == FaceSide.Front) ||
            (mirrored == false && traverseResult == FaceSide.Back)) {
          indices.Add((ushort)(startingIndexCount + loc2)); //lowerleft
          indices.Add((ushort)(startingIndexCount + loc1)); //upperright
          indices.Add((ushort)(startingIndexCount + loc3)); //lowerright
        }
        else {
          indices.Add((ushort)(startingIndexCount + loc1)); //upperright
          indices.Add((ushort)(startingIndexCount + loc2)); //lowerleft
          indices.Add((ushort)(startingIndexCount + loc3)); //lowerright
        }
      }

      for (int pointIndex = 0; pointIndex < mesh.NumPoints; pointIndex++) {
        double[] pt = mesh.GetPoint(pointIndex);
        Vector3 point = transformation * new Vector3(pt[0], pt[1], pt[2]);

        meshBounds.Merge(point);

        double[] normal1 = mesh.GetVertexNormal(pointIndex);
        // Normals use the 3x3 chain rather than the full matrix, so translation doesn't move them,
        // and they are renormalised afterwards.
        Vector3 normal = (inv_transform_p3x3 * new Vector3(normal1[0], normal1[1], normal1[2])).NormalisedCopy;
        if(traverseResult == FaceSide.Back) {
          normal = -normal;
        }

        double[] uv = null;
        if(traverseResult == FaceSide.Front) {
          uv = mesh.GetFrontUVPoint(pointIndex);
        } else {
          uv = mesh.GetBackUVPoint(pointIndex);
        }
        // e.g. uv (0.5, 0.25, 2) gives (0.25, -0.125); v is also negated.
        Vector2 texcoord = new Vector2(uv[0], -uv[1]) / uv[2]; // divide using the third UV component (W)

        // Stays white unless the buffer has no material while the face does, e.g. a colour that
        // HasValidColor refused.
        ColourValue color = ColourValue.White;
        // if no texture, then we need to use the material color
        if(currentMesh.Material == null && currMaterial != null) {
          color = ConvertSkpColor(currMaterial.Color);
        }

        vertices.Add(new PNTCVert() {
          Position = point,
          Normal = normal,
          Color = color,
          TexCoord = texcoord
        });
      }
    }

    /// <summary>
    /// The value is read as ARGB, with alpha in the top byte.
    /// </summary>
    private ColourValue ConvertSkpColor(uint argb) {
      ColourValue cv = new ColourValue();
      cv.SetAsARGB(argb);
      return cv;
    }

    /// <summary>
    /// Total from the file, used for the progress fraction.
    /// </summary>
    private int m_totalNumFaces;
    /// <summary>
    /// Running count of visible faces emitted, incremented once per face after both sides.
    /// </summary>
    private int m_numFacesTraversed;

    private string m_fileName;
    private string m_origName;
    private Action m_DoEventsAction;
    /// <summary>
    /// Returned in ImportResult; GetTextureInfo&lt;T&gt; appends to it by ref.
    /// </summary>
    private string m_textures = string.Empty; // list of textures we did not write to bin

    //shared textures keyed by the material name to reduce texture memory usage
    private readonly Dictionary<string, MaterialBase> m_textureToTextureData = new Dictionary<string, MaterialBase>();
  }
}
