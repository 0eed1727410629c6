/*
 * Node contract combining intelligent, element and property object roles, with inbound and
 * outbound links and a fixed-object view.
 */
namespace GalteZa
{
	public interface INodeObject : IIntelligentObject, IElementObject, IPropertyObject
	{
		ILinkObjects OutboundLinks { get;}
		ILinkObjects InboundLinks { get; }
		IFixedObject Fixed { get; }
	}
}
