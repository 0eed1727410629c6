// Stand-in for the SketchUp importer library (SketchupImporterCLI.dll, the C++/CLI wrapper of the
// SketchUp C API) that the 3D importer console loads. The SketchUp reader is not here: opening a
// model refuses every file, so the importer ends in its own error; nothing else can be reached.
using System;

namespace SketchUpImporterCLI
{
    public class SkpModel : IDisposable
    {
        public SkpModel(string fileName)
        {
            throw new NotSupportedException("SketchUp files cannot be read: the SketchUp reader is not installed (" + fileName + ").");
        }

        public string Description => throw Closed();
        public int NumberOfFaces => throw Closed();
        public SkpEntities GetEntities() => throw Closed();
        public void Dispose() { }

        /// <summary>No model opens, so no entity of one is ever handed out.</summary>
        internal static Exception Closed() => new ObjectDisposedException("SkpModel");
    }

    public abstract class SkpList : IDisposable
    {
        internal SkpList() { }
        public bool IsHidden(int index) => throw SkpModel.Closed();
        public double[] GetTransformationAt(int index) => throw SkpModel.Closed();
        public bool GetHasMaterialAt(int index) => throw SkpModel.Closed();
        public SkpMaterial GetMaterialAt(int index) => throw SkpModel.Closed();
        public void Dispose() { }
    }

    public sealed class SkpEntities : SkpList
    {
        public SkpGroups GetGroups() => throw SkpModel.Closed();
        public SkpInstances GetInstances() => throw SkpModel.Closed();
        public SkpFaces GetFaces() => throw SkpModel.Closed();
        public SkpStandaloneEdges GetStandaloneEdges() => throw SkpModel.Closed();
        public SkpCurves GetCurves() => throw SkpModel.Closed();
        public SkpImages GetImages() => throw SkpModel.Closed();
    }

    public sealed class SkpGroups : SkpList
    {
        public int NumGroups() => throw SkpModel.Closed();
        public SkpEntities GetEntitiesAt(int index) => throw SkpModel.Closed();
    }

    public sealed class SkpInstances : SkpList
    {
        public int NumInstances() => throw SkpModel.Closed();
        public SkpEntities GetDefinitionEntitiesAt(int index) => throw SkpModel.Closed();
    }

    public sealed class SkpFaces : SkpList
    {
        public int NumFaces() => throw SkpModel.Closed();
        public SkpMesh CreateMeshAt(int index) => throw SkpModel.Closed();
        public SkpMaterial FrontMaterialAt(int index) => throw SkpModel.Closed();
        public SkpMaterial BackMaterialAt(int index) => throw SkpModel.Closed();
    }

    public sealed class SkpStandaloneEdges : SkpList
    {
        public int NumEdges() => throw SkpModel.Closed();
        public double[] GetStartPoint(int index) => throw SkpModel.Closed();
        public double[] GetEndPoint(int index) => throw SkpModel.Closed();
        public uint GetColor(int index) => throw SkpModel.Closed();
    }

    public sealed class SkpCurves : SkpList
    {
        public int NumCurves() => throw SkpModel.Closed();
        public int GetNumEdges(int index) => throw SkpModel.Closed();
        public SkpStandaloneEdges GetEdges(int index) => throw SkpModel.Closed();
    }

    public sealed class SkpImages : SkpList
    {
        public int NumImages() => throw SkpModel.Closed();
        public double[] GetImageSizeAt(int index) => throw SkpModel.Closed();
        public string GetImageFileNameAt(int index) => throw SkpModel.Closed();
        public void WriteImageAtToFile(int index, string fileName) => throw SkpModel.Closed();
    }

    public sealed class SkpMesh : SkpList
    {
        public int NumPoints => throw SkpModel.Closed();
        public int NumPolygons => throw SkpModel.Closed();
        public int GetPolygonPointIndex(int polygon, int corner) => throw SkpModel.Closed();
        public double[] GetPoint(int index) => throw SkpModel.Closed();
        public double[] GetVertexNormal(int index) => throw SkpModel.Closed();
        public double[] GetFrontUVPoint(int index) => throw SkpModel.Closed();
        public double[] GetBackUVPoint(int index) => throw SkpModel.Closed();
    }

    public sealed class SkpMaterial
    {
        internal SkpMaterial() { }
        public string Name => throw SkpModel.Closed();
        public string TextureFileName => throw SkpModel.Closed();
        public uint Color => throw SkpModel.Closed();
        public bool IsTexture => throw SkpModel.Closed();
        public void WriteTextureToFile(string fileName) => throw SkpModel.Closed();
    }
}
