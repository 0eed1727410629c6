/*
 * Identifies a remote object by domain id and object id, optionally narrowed to one property,
 * method or member of unknown type. Each serialized member carries a MessagePack key equal to its
 * DataContract order, so both serializers lay out fields in the same sequence.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using MessagePack;

namespace DalroBex;

[DataContract]
public record class FrameworkObjectHandle
{
    [SerializationConstructor]
    public FrameworkObjectHandle(int domainId, UInt128 objectId)
    {
        DomainId = domainId;
        ObjectId = objectId;
    }

    /// <summary>
    /// True when the domain id equals the protocol's reserved out-of-band domain; it is not
    /// serialized, so it is recomputed from DomainId after reading.
    /// </summary>
    [IgnoreMember]
    public bool IsOOBMessage => DomainId == Protocol.OOBMessageDomainId;

    [Key(0), DataMember(Order = 0)]
    public int DomainId { get; init; }

    [Key(1), DataMember(Order = 1)]
    public UInt128 ObjectId { get; init; }

    [Key(2), DataMember(Order = 2)]
    public PropertyReference? Property { get; init; }

    [Key(3), DataMember(Order = 3)]
    public MethodReference? Method { get; init; }

    [Key(4), DataMember(Order = 4)]
    public PropertyOrMethodReference? MemberOfUnknownType { get; init; }

    /// <summary>
    /// After a true result, the attribute lets callers read Property without a null check.
    /// </summary>
    [IgnoreMember, IgnoreDataMember]
    [MemberNotNullWhen(true, nameof(Property))]
    public bool IsPropertyHandle => Property is not null;
    [IgnoreMember, IgnoreDataMember]
    [MemberNotNullWhen(true, nameof(Method))]
    public bool IsMethodHandle => Method is not null;
    [IgnoreMember, IgnoreDataMember]
    [MemberNotNullWhen(true, nameof(MemberOfUnknownType))]
    public bool IsMemberOfUnknownTypeHandle => MemberOfUnknownType is not null;
}
