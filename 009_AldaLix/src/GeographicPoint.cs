namespace AldaLix
{
   /// <summary>
   /// A point on the earth in degrees, latitude first.
   /// </summary>
   public struct GeographicPoint
   {
      public GeographicPoint( double latitude, double longitude )
      {
         Latitude = latitude;
         Longitude = longitude;
      }

      /// <summary>
      /// Degrees north of the equator; negative is south.
      /// </summary>
      public double Latitude { get; }

      /// <summary>
      /// Degrees east of Greenwich; negative is west.
      /// </summary>
      public double Longitude { get; }

      public override string ToString()
      {
         return string.Format( "GeographicPoint({0}, {1})", Latitude, Longitude );
      }
   }
}
