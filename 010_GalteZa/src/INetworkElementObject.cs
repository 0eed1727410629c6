/*
 * Element object that also carries properties and exposes its network links.
 */
namespace GalteZa
{
	public interface INetworkElementObject : IElementObject, IPropertyObject
	{
		INetworkLinks Links { get; }
	}
}
