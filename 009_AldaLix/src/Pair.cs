namespace AldaLix
{
   /// <summary>
   /// Two values kept together, such as whether a ray hits and how far along it. The fields can
   /// be set on their own.
   /// </summary>
   public struct Pair<TFirst, TSecond>
   {
      public TFirst first;
      public TSecond second;

      public Pair( TFirst first, TSecond second )
      {
         this.first = first;
         this.second = second;
      }

      public override string ToString()
      {
         return string.Format( "Pair({0}, {1})", first, second );
      }
   }
}
