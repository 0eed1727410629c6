namespace GalteZa
{
  /// <summary>
  /// Used as a return type for the RegisterSimpleStateExtension and equivalent extension API.
  /// </summary>
  /// <returns>Returns a the value of a state as a double.</returns>
  public delegate double DorvetecSimpleRealNumberFunc(object element);
}
