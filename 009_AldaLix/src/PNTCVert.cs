namespace AldaLix
{
   /// <summary>
   /// A vertex with Position, Normal, Texture coordinate and Colour.
   /// </summary>
   public struct PNTCVert
   {
      /// <summary>
      /// Bytes one vertex takes in a render buffer: position and normal as three floats each,
      /// the colour packed in four bytes and the texture coordinate as two floats.
      /// </summary>
      public const int ByteSize = 3 * 4 + 3 * 4 + 4 + 2 * 4;

      public Vector3 Position;
      public Vector3 Normal;
      public ColourValue Color;
      public Vector2 TexCoord;

      public PNTCVert( Vector3 position, Vector3 normal, ColourValue color, Vector2 texCoord )
      {
         Position = position;
         Normal = normal;
         Color = color;
         TexCoord = texCoord;
      }

      /// <summary>
      /// The same vertex moved by <paramref name="offset"/>.
      /// </summary>
      public PNTCVert Offset( Vector3 offset )
      {
         return new PNTCVert( Position + offset, Normal, Color, TexCoord );
      }
   }
}
