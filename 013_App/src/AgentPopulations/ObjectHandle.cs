using Displays;

namespace AgentPopulations
{
    /// <summary>
    /// A material with an optional tag; it converts implicitly to and from MaterialBase.
    /// </summary>
    internal struct ObjectHandle
    {
        public readonly MaterialBase Material;
        public readonly object Tag;

        public ObjectHandle(MaterialBase material, object tag)
        {
            Material = material;
            Tag = tag;
        }

        /// <summary>The material, under the short name the symbol graphics read it by.</summary>
        public MaterialBase CwB => Material;

        /// <summary>
        /// The tag as the flag it carries beside a symbol's material (the symbol's previous flag
        /// kept for an undo); null when the tag holds no flag.
        /// </summary>
        public bool? Cwb => Tag as bool?;

        public static implicit operator ObjectHandle(MaterialBase material)
        {
            return new ObjectHandle(material, null);
        }

        /// <summary>
        /// This conversion drops Tag, so a round trip through MaterialBase loses it.
        /// </summary>
        public static implicit operator MaterialBase(ObjectHandle handle)
        {
            return handle.Material;
        }

        public static readonly ObjectHandle None = new ObjectHandle(null, null);
    }
}
