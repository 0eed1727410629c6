using System.Runtime.Serialization;
using MessagePack;

namespace DalroBex;

/// <summary>
/// Names a property the way MethodReference names a method: both sides must compute these three
/// values identically to match properties.
/// </summary>
[DataContract]
public readonly record struct PropertyReference
(
    [property: Key(0), DataMember(Order = 0)]
    int InterfaceIndex,
    [property: Key(1), DataMember(Order = 1)]
    int InterfaceTypeNameHash,
    [property: Key(2), DataMember(Order = 2)]
    int PropertyMetadataToken
);
