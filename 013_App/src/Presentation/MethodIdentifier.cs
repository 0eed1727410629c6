namespace Presentation
{
    /// <summary>
    /// Names the method of a remote call as the message carries it: the index of its name, the
    /// padding after the name, and the method's key. Method key -1 on object 0 asks for the user
    /// state.
    /// </summary>
    internal readonly struct MethodIdentifier
    {
        public MethodIdentifier(int methodNameIndex, int paddingLength, int methodKey)
        {
            MethodNameIndex = methodNameIndex;
            PaddingLength = paddingLength;
            MethodKey = methodKey;
        }

        public int MethodNameIndex { get; }

        public int PaddingLength { get; }

        public int MethodKey { get; }
    }
}
