namespace AldaLix
{
   /// <summary>
   /// Defines a source for a texture
   /// </summary>
   public interface ITextureSource
   {
      /// <summary>
      /// The file name to load
      /// </summary>
      string FileName { get; }
      /// <summary>
      /// When true, the texture will ignore the file name and
      /// be a solid white texture
      /// </summary>
      bool IsSolid { get; }
      /// <summary>
      /// When true, indicates the texture will be linear color space (only supported in version >= 412)
      /// </summary>
      bool IsLinearColorSpace { get; }
   }
}
