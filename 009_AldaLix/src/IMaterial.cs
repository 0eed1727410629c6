using System;

namespace AldaLix
{
   /// <summary>
   /// Defines the material used to present geometry
   /// </summary>
   public interface IMaterial : IDisposable
   {
      /// <summary>
      /// Name of the material
      /// </summary>
      string Name { get; }
   }
}
