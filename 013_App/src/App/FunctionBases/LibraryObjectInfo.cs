using System;
using System.Drawing;
using Dorvetec.Containers;

namespace App.FunctionBases
{
    /// <summary>
    /// What a library tells about one of its objects before the object's definition is loaded:
    /// name, description, icon (as an image and as the bytes it was read from), the definition's
    /// unique ID, its update count and its visibility in the library.
    /// </summary>
    internal class LibraryObjectInfo
    {
        private string name;
        private string description;
        private Image icon;
        private byte[] iconBytes;
        private Guid modelId;
        private int updateCount;
        private LibraryVisibility visibility;

        public string GetName() => this.name;

        public void SetName(string value) => this.name = value;

        public string GetDescription() => this.description;

        public void SetDescription(string value) => this.description = value;

        public Image GetIcon() => this.icon;

        public void SetIcon(Image value) => this.icon = value;

        public void SetIconBytes(byte[] value) => this.iconBytes = value;

        public Guid GetModelId() => this.modelId;

        public void SetModelId(Guid value) => this.modelId = value;

        public int GetUpdateCount() => this.updateCount;

        public void SetUpdateCount(int value) => this.updateCount = value;

        public LibraryVisibility GetVisibility() => this.visibility;

        public void SetVisibility(LibraryVisibility value) => this.visibility = value;
    }
}
