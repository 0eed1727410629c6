/*
 * Identifies a method by interface index, interface type-name hash and metadata token, with
 * MessagePack keys matching DataContract order.
 */
using System.Runtime.Serialization;
using MessagePack;

namespace DalroBex;

[DataContract]
public readonly record struct MethodReference
(
    [property: Key(0), DataMember(Order = 0)]
    int InterfaceIndex,
    [property: Key(1), DataMember(Order = 1)]
    int InterfaceTypeNameHash,
    [property: Key(2), DataMember(Order = 2)]
    int MethodMetadataToken
);
