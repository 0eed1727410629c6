/*
 * Lists numbered message kinds and declares a contract for invoking a method on an object from
 * argument bytes, reporting the return value's type.
 */
using System.Buffers.Binary;
using System.Linq.Expressions;

namespace DalroBex;

public enum MessageTypes
{
    None = 0,
    MethodCall = 1,
    MethodCallReturn = 2,
    RemoteEvent = 3,
    RemoteEventReturn = 4,
    MethodCallException = 5,
    RemoteReferenceDropped = 6,
}

public interface IObjectMethodCaller
{
    object? CallMethod(object obj, MethodReference methodId, Type[] validInterfaces, ReadOnlySpan<byte> messageArgs, out Type retValType);
}
