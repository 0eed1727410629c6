using System.Runtime.Serialization;
using MessagePack;

namespace DalroBex;

/// <summary>
/// A member whose kind (property or method) the sender does not know, so it is named by the
/// member name instead of a metadata token; both sides must compute these values identically.
/// </summary>
[DataContract]
public readonly record struct PropertyOrMethodReference
(
    [property: Key(0), DataMember(Order = 0)]
    int InterfaceIndex,
    [property: Key(1), DataMember(Order = 1)]
    int InterfaceTypeNameHash,
    [property: Key(2), DataMember(Order = 2)]
    string MemberName
);
