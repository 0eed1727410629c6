namespace App.Memory
{
    /// <summary>The rest of DoubleVector3: to and from the renderer's vectors and orientations.</summary>
    internal partial struct DoubleVector3
    {
        public DoubleVector3(AldaLix.Vector3 vector) : this(vector.x, vector.y, vector.z)
        {
        }

        /// <summary>The vector as the renderer's vector (a direction its orientations are made from).</summary>
        public AldaLix.Vector3 D() => new AldaLix.Vector3(bGL, bGl, bGM);

        public AldaLix.Vector3 b() => D();

        /// <summary>The direction the orientation turns the forward axis (-z) to.</summary>
        public static DoubleVector3 From(AldaLix.Quaternion orientation)
        {
            return new DoubleVector3(orientation * AldaLix.Vector3.NEGATIVE_UNIT_Z);
        }
    }
}
