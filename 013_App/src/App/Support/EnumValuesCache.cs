/*
 * Caches, for each enum type, the result of Enum.GetValues as an int array. One lock guards the
 * dictionary, so concurrent callers share a single filled entry for each type.
 */
#pragma warning disable 0028
#nullable disable
namespace App.Support
{
internal class EnumValuesCache
{
object syncRoot= new object();
System.Collections.Generic.Dictionary<System.Type,int[]> typeValues= new System.Collections.Generic.Dictionary<System.Type,int[]>();
public EnumValuesCache()
{
}
[System.Runtime.CompilerServices.SpecialName]
public object SyncRoot()
{
return syncRoot;
}
[System.Runtime.CompilerServices.SpecialName]
public System.Collections.Generic.Dictionary<System.Type,int[]> TypeValueCache()
{
return typeValues;
}
public int[] GetValuesForType(System.Type aa)
{
lock (SyncRoot())
{
int[] ad;
if (!TypeValueCache().TryGetValue(aa,out ad))
{
// The int[] cast requires an int-based enum; callers share this cached array.
ad= (int[])System.Enum.GetValues(aa);
TypeValueCache()[aa]= ad;
}
return ad;
}
}
}
}
