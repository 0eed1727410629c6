namespace DalroBex;

/// <summary>
/// The two-byte code written in front of each value in a message; the value's bytes follow it.
/// StartObjectReference is 1 because a null reference is written as code 1 with a zero id.
/// </summary>
public enum MessageValueTypeCodes : UInt16
{
    None = 0,
    StartObjectReference = 1,
    LocalObjectCode = 2,
    StartEnumerable = 3,
    StringCode = 4,
    INT32Code = 5,
    INT64Code = 6,
    ByteCode = 7,
    CharCode = 8,
    DoubleCode = 9,
    FloatCode = 10,
    BoolCode = 11,
    DateTimeCode = 12,
}
