/*
 * Runs one end of a two-process object-remoting link over a message pipe: a receive loop reads
 * framed messages and either serves calls from the other process on local objects or completes
 * calls this process is waiting on. Outgoing calls and events register a pending completion source
 * under a call id, put the message on the pipe and block until the loop delivers the matching
 * result, exception or acknowledgment. Values travel as a two-byte type code followed by a
 * payload. Primitives, strings, arrays and structs are copied, other local objects are registered
 * under ids and sent as references, and incoming references become proxies cached weakly by id.
 * ReflectionCaller turns an incoming method identifier back into an interface method and invokes
 * it, and a RemoteProxy's finalizer tells the other process to drop the object it stands for.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using App.Adapters;
using ScriptHost;

namespace Presentation
{
    internal partial class RemotingListener : IDisposable
    {
        /// <summary>
        /// Type codes written as the first two bytes of every encoded value. Null and Object share
        /// code 1: a null is written as code 1 followed by eight zero bytes, which the Object
        /// branch of ReadObject reads as object id 0 and so as null.
        /// </summary>
        private enum MessageType : ushort
        {
            Null = 1,
            Object = 1,
            Bool = 11,
            Char = 8,
            Byte = 7,
            Int = 5,
            Int64 = 6,
            Float = 10,
            Double = 9,
            DateTime = 12,
            String = 4,
            ProxyForRemoteObject = 2,
            Array = 3,
        }

        /// <summary>
        /// Event id that marks a RemoteEvent as the completion of a task sent by reference; the
        /// receiver then sets the result on its RemoteTask proxy for that object id.
        /// </summary>
        private const int Handle_Async_Completion_Key = -100;
        /// <summary>
        /// Upper bound on array elements, checked both when writing and when reading, so an array
        /// of 129 elements is refused with InvalidOperationException before any element is encoded.
        /// </summary>
        private const int MaxArraySize = 128;

        /// <summary>
        /// Name returned by GetName; it only prefixes log lines.
        /// </summary>
        private string filter = string.Empty;
        /// <summary>
        /// Cancelled by Dispose; its token is passed to the pipe read and to the delays in
        /// AwaitReturn and SendRemoteEvent, so pending waits end with a TimeoutException.
        /// </summary>
        private readonly CancellationTokenSource cts = new();
        private readonly ReferenceRegistry memory = new();

        private readonly IMessagePipe dorvetecSocket;
        /// <summary>
        /// Optional factory tried first for each incoming object reference; when it is missing or
        /// returns null, the built-in proxy kinds in ReadObject are used.
        /// </summary>
        private readonly Func<Type, RemotingListener, int, object>? createRemoteObjectProxy;
        /// <summary>
        /// Optional factory for the caller that dispatches incoming calls on a local object's type;
        /// without it, or when it returns null, a ReflectionCaller is built.
        /// </summary>
        private readonly Func<Type, IRemoteCaller>? resolveObjectMethodCaller;
        /// <summary>
        /// Assemblies whose interfaces may be exposed, and whose types are searched first when an
        /// incoming interface name is resolved.
        /// </summary>
        private readonly Assembly[] validInterfaceAssemblies;
        /// <summary>
        /// Given a delegate target about to be invoked for the other process; the disposable it
        /// returns brackets that invocation.
        /// </summary>
        private readonly Func<object, IDisposable?>? invokingDelegateFunc;

        /// <summary>
        /// Guards nameResolvers, a plain Dictionary shared by the thread-pool tasks that serve
        /// incoming calls.
        /// </summary>
        private readonly object resolverLock = new();
        private readonly Dictionary<Type, IRemoteCaller> nameResolvers = new();
        /// <summary>
        /// Guards objTypes, the cache of each type's exposed interfaces.
        /// </summary>
        private readonly object otherLock = new();
        private readonly Dictionary<Type, Type[]> objTypes = new();

        /// <summary>
        /// Advanced with Interlocked.Increment, which returns the new value, so the first object id
        /// is 101 and the first call id 11. Object ids are therefore never 0, which the wire format
        /// uses for null and for the user-state request.
        /// </summary>
        private int nextObjectId = 100;
        private int nextCallId = 10;

        /// <summary>
        /// Local objects sent to the other process by reference, keyed by the id they were given;
        /// incoming calls and returned references look them up here, and a DropReference message
        /// removes them.
        /// </summary>
        private readonly ConcurrentDictionary<int, object> localTypeObjectIdLookup = new();
        /// <summary>
        /// The reverse map from a local object to its id, compared by identity so that distinct but
        /// equal objects keep separate entries.
        /// </summary>
        private readonly ConcurrentDictionary<object, int> localObjReferenceCount = new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Proxies for the other process's objects, held weakly so they can be collected (their
        /// finalizer then sends DropReference); an entry whose target is gone is replaced by a
        /// fresh proxy.
        /// </summary>
        private readonly ConcurrentDictionary<int, WeakReference> remoteIdToProxy = new();
        /// <summary>
        /// Outgoing calls waiting for a reply, keyed by call id, together with the return type used
        /// to decode that reply.
        /// </summary>
        private readonly ConcurrentDictionary<int, (Type? ExpectedReturnType, TaskCompletionSource<object?> TCS)> currentMethodCalls = new();
        /// <summary>
        /// Outgoing events waiting for their RemoteEventResult acknowledgment, keyed by call id.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<object?>> remoteEventCallTCS = new();

        /// <summary>
        /// Object returned for a user-state request (object id 0, method key -1), which
        /// GetRemoteObject sends from the other side.
        /// </summary>
        private object? workerObject = null;

        public RemotingListener(IMessagePipe dorvetecSocket, Func<Type, RemotingListener, int, object>? createRemoteObjectProxy = null, Func<Type, IRemoteCaller>? resolveObjectMethodCaller = null, Assembly[]? validInterfaceAssemblies = null, Func<object, IDisposable?>? invokingDelegateFunc = null)
        {
            this.dorvetecSocket = dorvetecSocket;
            this.createRemoteObjectProxy = createRemoteObjectProxy;
            this.resolveObjectMethodCaller = resolveObjectMethodCaller;
            // A null list becomes empty; the exposable interfaces are then only the core ones in
            // PrimitiveTypes and GenericPrimitiveTypes, besides object, string, enums and
            // primitives.
            this.validInterfaceAssemblies = validInterfaceAssemblies ?? [];
            this.invokingDelegateFunc = invokingDelegateFunc;

            Console.WriteLine($"Listener running on .NET version {System.Environment.Version} (CLR {RuntimeInformation.FrameworkDescription})");
        }

        public string GetName()
        {
            return filter;
        }

        public void SetName(string name)
        {
            filter = name;
        }

        private Assembly[] AssemblyTypesToSearch => validInterfaceAssemblies;

        internal ReferenceRegistry GetRegistry() => memory;
        public object? UserState { get => workerObject; set => workerObject = value; }

        public void Dispose()
        {
            // Cancels before disposing, so the receive loop and any pending waits see the request;
            // the pipe is disposed only when it implements IDisposable.
            cts.Cancel();

            if (dorvetecSocket is IDisposable d)
                d.Dispose();
        }

        /// <summary>
        /// Blocks the calling thread: stores the object served to user-state requests, waits for
        /// the pipe to connect and then runs the receive loop until it ends.
        /// </summary>
        public void Serve(object? workerObj)
        {
            UserState = workerObj;

            dorvetecSocket.WaitForConnection();

            ReceiveLoop();
        }

        /// <summary>
        /// Handles one message per pass until cancellation, or until Redirect reports an empty read
        /// or an unrecognised message kind, which closes the loop.
        /// </summary>
        public void ReceiveLoop()
        {
            while (!cts.IsCancellationRequested)
            {
                bool res = Redirect();
                if (!res)
                {
                    Console.WriteLine("Did not receive message. Closing.");
                    break;
                }
            }
        }

        /// <summary>
        /// Non-generic core interfaces that may always be exposed or named, besides those of the
        /// configured assemblies.
        /// </summary>
        private static readonly Type[] PrimitiveTypes =
        [
            typeof(IDisposable),
            typeof(IEnumerable),
            typeof(IEnumerator),
            typeof(IDictionary),
            typeof(ICollection),
            typeof(IList)
        ];

        /// <summary>
        /// Generic definitions that are exposable only when every type argument is itself
        /// exposable, e.g. IList&lt;int&gt; but not a list over a class from an unlisted assembly.
        /// </summary>
        private static readonly Type[] GenericPrimitiveTypes =
        [
            typeof(IEnumerable<>),
            typeof(IEnumerator<>),
            typeof(IDictionary<,>),
            typeof(ICollection<>),
            typeof(IList<>),
            typeof(KeyValuePair<,>),
        ];

        /// <summary>
        /// The distinct assemblies of those types, searched after the configured assemblies when an
        /// incoming interface name is resolved.
        /// </summary>
        private static readonly Assembly[] AllAssemblies = [
            ..PrimitiveTypes.Select(_ => _.Assembly)
                .Concat(GenericPrimitiveTypes.Select(_ => _.Assembly))
                .Distinct()];

        /// <summary>
        /// Process-wide switch shared by all listeners; Log writes nothing while it is false.
        /// </summary>
        static bool verboseLogging = false;
        internal IDisposable? GetAsyncCompletionWrappedDesposable(object res)
        {
            // Returns null when no invokingDelegateFunc was given; a using over null is allowed,
            // so ReflectionCaller can wrap every delegate call the same way.
            return this.invokingDelegateFunc?.Invoke(res);
        }

        private static string ThreadPoolAvailableAndMaxThreads()
        {
            // Formats available and maximum counts for worker and completion-port threads as
            // avail/max|avail/max for the log prefix.
            System.Threading.ThreadPool.GetAvailableThreads(out var workerAvail, out var systemAvail);
            System.Threading.ThreadPool.GetMaxThreads(out var workerMax, out var systemMax);
            return $"{workerAvail}/{workerMax}|{systemAvail}/{systemMax}";
        }

        public static bool IsTraceEnabled()
        {
            return verboseLogging;
        }

        public static void SetTraceEnabled(bool value)
        {
            verboseLogging = value;
        }

        private void Log(string message)
        {
            if (!IsTraceEnabled()) return;

            // Each line carries the listener name, UTC minutes:seconds.milliseconds and
            // thread-pool headroom, so interleaved handler tasks can be followed.
            Console.WriteLine($"[{this.GetName()}] [{DateTime.UtcNow:mm:ss.fff}] [{ThreadPoolAvailableAndMaxThreads()}] {message}");
        }

        /// <summary>
        /// Reads one message and dispatches on its first int, the message kind; the rest is a
        /// kind-specific header of ints followed by encoded values. Returns false for an empty read
        /// or an unknown kind, which ends ReceiveLoop. Incoming calls and events run on the thread
        /// pool, so this loop keeps delivering replies to calls that those handlers themselves make
        /// and block on.
        /// </summary>
        private bool Redirect()
        {
            // One 1 MiB pooled buffer per message; a message must fit in it, and the slices used
            // later are copied out with ToArray because the buffer returns to the pool when this
            // method ends.
            using var messageBuffer = MemoryPool<byte>.Shared.Rent(1024 * 1024);
            var span = messageBuffer.Memory.Span;
            var msgSize = dorvetecSocket.GetMessage(span, cts.Token);

            if (msgSize == 0)
                return false;

            // The buffer is viewed as ints for the header; a MethodCall header is six ints (24
            // bytes): kind, call id, object id, interface index, interface name hash and method
            // token.
            var buf = span[..msgSize];
            var fullMsgArgs = MemoryMarshal.Cast<byte, int>(buf);
            // ProcessNodeKind values are compared as ints; replies write their kind into the first
            // int the same way.
            if (fullMsgArgs[0] == (int)ProcessNodeKind.MethodCall)
            {
                int callId = fullMsgArgs[1];
                int objId = fullMsgArgs[2];
                int methodNameIndex = fullMsgArgs[3];
                int paddingLength = fullMsgArgs[4];
                int methodKey = fullMsgArgs[5];
                // Copied because the pooled buffer is released when Redirect returns, which can be
                // before the task below reads the arguments.
                var methodBytes = buf[24..].ToArray();

                Log($"MethodCall for call {callId}, object {objId}, method {methodKey}");

                var callInfo = new MethodIdentifier(methodNameIndex, paddingLength, methodKey);

                Log($"Before handling MethodCall for call {callId}, object {objId}, method {methodKey}");

                // Start task to truly decouple.
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        Log($"Handling MethodCall for call {callId}, object {objId}, method {methodKey}");

                        object? ret = null;
                        Type retType = typeof(void);
                        Exception? methodCallException = null;

                        // Object id 0 with method key -1 is the user-state request from
                        // GetRemoteObject; the runtime type of the state decides how it is
                        // encoded.
                        if (objId == 0 && methodKey == -1)
                        {
                            ret = UserState;
                            retType = this.UserState?.GetType() ?? typeof(object);
                        }
                        else
                        {
                            try
                            {
                                // An unknown object id throws KeyNotFoundException here, which is
                                // returned as a MethodCallException by the catch below.
                                var obj = this.localTypeObjectIdLookup[objId];
                                var resolver = this.GetObjectMethodCaller(obj.GetType());
                                // The object's exposed interfaces, in the order that both sides
                                // index by MethodNameIndex.
                                var types = this.GetObjectTypes(obj.GetType());
                                try
                                {
                                    ret = resolver.CallMethod(obj, callInfo, types, methodBytes, out retType);
                                }
                                catch (Exception ex)
                                {
                                    methodCallException = ex;
                                    // Reflection invocation wraps the callee's exception in
                                    // TargetInvocationException, so the inner exception is
                                    // reported instead.
                                    if (ex is TargetInvocationException wrapperException && wrapperException.InnerException is not null)
                                        methodCallException = wrapperException.InnerException;

                                    // The failure crosses the pipe as a string; the caller's
                                    // Redirect turns it into a RemoteException.
                                    ret = $"Message: {methodCallException.Message}. Stack trace: {methodCallException.StackTrace}";
                                    retType = typeof(string);
                                }
                            }
                            catch (Exception ex)
                            {
                                methodCallException = ex;
                                ret = $"Exception resolving method call for local object. Message: {ex.Message}";
                                retType = typeof(string);
                            }
                        }

                        // The reply is framed like every result: kind, call id, then the encoded
                        // return value.
                        using var responseBuffer = MemoryPool<byte>.Shared.Rent(1024 * 1024);

                        // Completed only after PutMessage, so a returned Task's completion event
                        // (see AddCompletionAction) cannot reach the other side before the reply
                        // that carries the task's id.
                        var tcs = new TaskCompletionSource<object?>();
                        var len = WriteTypeAndRetvalMessage(responseBuffer.Memory.Span, callId, ret, tcs.Task, retType, methodCallException is null ? ProcessNodeKind.MethodCallResult : ProcessNodeKind.MethodCallException);
                        Log($"Returning value for call {callId}, object {objId}, method {methodKey}... {methodCallException?.Message}");
                        dorvetecSocket.PutMessage(responseBuffer.Memory.Span[..len]);
                        Log($"...returned value for call {callId}, object {objId}, method {methodKey}");

                        tcs.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception handling MethodCall for call {callId}, object {objId}, method {methodKey}. Exception {ex}");
                        using var errorBuffer = MemoryPool<byte>.Shared.Rent(1024 * 1024);
                        // When encoding or sending the reply fails, an exception reply is still
                        // attempted, so the caller's AwaitReturn is not left waiting until its
                        // timeout.
                        var errorLen = WriteTypeAndRetvalMessage(errorBuffer.Memory.Span, callId, $"Exception returning value. Message: {ex.Message}", Task.CompletedTask, typeof(string), ProcessNodeKind.MethodCallException);
                        dorvetecSocket.PutMessage(errorBuffer.Memory.Span[..errorLen]);
                        throw;
                    }
                });

                return true;
            }
            else if (fullMsgArgs[0] == (int)ProcessNodeKind.RemoteEvent)
            {
                Log($"RemoteEvent");

                // A RemoteEvent header is four ints (16 bytes): kind, call id, the id of the other
                // side's object the event refers to, and the event id.
                var callId = fullMsgArgs[1];
                var remoteObjectId = fullMsgArgs[2];
                var eventId = fullMsgArgs[3];

                var payload = buf[16..].ToArray();

                Log($"Before handling RemoveEvent");

                // Start task to truly decouple.
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        Log($"Handling RemoteEvent");

                        object? obj = null;
                        // The object id names an object this side holds a proxy for; an unknown id
                        // or a collected proxy leaves obj null, and the event is only
                        // acknowledged.
                        if (this.remoteIdToProxy.TryGetValue(remoteObjectId, out var weakRef) && weakRef.Target is not null)
                            obj = weakRef.Target;

                        // Only task completion is acted on: the payload is decoded as the task's
                        // result type and set through TrySetResult, found by reflection because
                        // RemoteTask<T> is generic.
                        if (eventId == Handle_Async_Completion_Key &&
                            obj is not null &&
                            obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(RemoteTask<>))
                        {
                            var genericPargType = obj.GetType().GetGenericArguments()[0];
                            ReadObject(payload, out var val, genericPargType);
                            obj.GetType().GetMethod("TrySetResult", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, [genericPargType], null)!.Invoke(obj, [val]);
                        }

                        // Every event is acknowledged with a null RemoteEventResult, which
                        // releases SendRemoteEvent on the other side.
                        using var returnBuffer = MemoryPool<byte>.Shared.Rent(1024 * 1024);
                        var tcs = new TaskCompletionSource<object?>();
                        var len = WriteTypeAndRetvalMessage(returnBuffer.Memory.Span, callId, null, tcs.Task, typeof(object), ProcessNodeKind.RemoteEventResult);
                        dorvetecSocket.PutMessage(returnBuffer.Memory.Span[..len]);
                        tcs.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception handling RemoteEvent. Exception: {ex}");
                        throw;
                    }
                });
                return true;
            }
            else if (fullMsgArgs[0] == (int)ProcessNodeKind.DropReference)
            {
                // The header is kind, an event id used only for logging, and the id of a local
                // object the other side no longer references.
                var eventId = fullMsgArgs[1];
                var objIdToDrop = fullMsgArgs[2];

                Log($"Dropping reference to object id {objIdToDrop} via event id {eventId}");

                // Removing the object from both maps lets it be collected and makes later
                // references to the id resolve to null; an unknown id is ignored.
                if (this.localTypeObjectIdLookup.TryGetValue(objIdToDrop, out var obj))
                {
                    localTypeObjectIdLookup.TryRemove(objIdToDrop, out _);
                    localObjReferenceCount.TryRemove(obj, out _);
                }

                return true;
            }
            else if (fullMsgArgs[0] == (int)ProcessNodeKind.MethodCallResult)
            {
                var receivedCallId = fullMsgArgs[1];

                Log($"MethodCallReturn - id {receivedCallId}");

                // The pending call's return type steers decoding, e.g. of a struct or a typed
                // array; an unknown call id leaves it null and callInfo at its default, whose null
                // TCS discards the value.
                Type? expectedReturnType = null;
                if (this.currentMethodCalls.TryGetValue(receivedCallId, out var callInfo))
                {
                    expectedReturnType = callInfo.ExpectedReturnType;
                    if (expectedReturnType is not null)
                        Log($"Got expected call return type as '{expectedReturnType}'");
                }
                else
                {
                    Log($"Could not resolve id {receivedCallId} to a method call info");
                }

                // Result messages have an eight-byte header (kind and call id) followed by exactly
                // one encoded value.
                ReadObject(buf[8..], out var retv, expectedReturnType);
                callInfo.TCS?.TrySetResult(retv);
                Log($"Set return value on waiting task");

                return true;
            }
            else if (fullMsgArgs[0] == (int)ProcessNodeKind.MethodCallException)
            {
                var receivedCallId = fullMsgArgs[1];

                Log($"MethodCallException - id {receivedCallId}");

                this.currentMethodCalls.TryGetValue(receivedCallId, out var callInfo);
                // The payload is the string written by the serving side's catch blocks.
                ReadObject(buf[8..], out var exception, typeof(string));
                callInfo.TCS?.TrySetException(new RemoteException(exception?.ToString() ?? string.Empty));

                Log($"Set exception on waiting task. Message: {exception?.ToString()}");

                return true;
            }
            else if (fullMsgArgs[0] == (int)ProcessNodeKind.RemoteEventResult)
            {
                var receivedCallId = fullMsgArgs[1];

                Log($"RemoteEventReturn - id {receivedCallId}");

                // An unknown call id leaves tcs null, and the acknowledgment is dropped.
                remoteEventCallTCS.TryGetValue(receivedCallId, out var tcs);
                ReadObject(buf[8..], out var retv, typeof(object));
                tcs?.TrySetResult(retv);

                return true;
            }

            return false;
        }

        private IRemoteCaller GetObjectMethodCaller(Type objType)
        {
            // One caller per type, built on first use and reused by all later calls on objects of
            // that type.
            lock (resolverLock)
            {
                if (!nameResolvers.TryGetValue(objType, out var resolver))
                {
                    resolver = this.resolveObjectMethodCaller?.Invoke(objType) ?? new ReflectionCaller(objType, this, GetObjectTypes(objType), Log);
                    nameResolvers[objType] = resolver;
                }
                return resolver;
            }
        }

        /// <summary>
        /// Layout is the code, the char count as an int, then the UTF-16 chars; e.g. "hi" takes 2 +
        /// 4 + 4 = 10 bytes.
        /// </summary>
        private static int WriteStringToBuffer(Span<byte> destination, string str)
        {
            MemoryMarshal.Cast<byte, ushort>(destination)[0] = (ushort)MessageType.String;
            MemoryMarshal.Cast<byte, int>(destination[2..])[0] = str.Length;
            var destinationString = MemoryMarshal.Cast<byte, char>(destination[6..]);
            str.AsSpan().CopyTo(destinationString);
            return 2 + 4 + (str.Length * 2);
        }

        /// <summary>
        /// Encodes one value at the start of destination and returns the bytes used. Primitives,
        /// strings and arrays are copied, structs are written field by field, proxies go back as
        /// the other side's id, and any other object is registered under a local id and sent as a
        /// reference. tcs completes once the containing message is sent; it delays completion
        /// events for Tasks sent here.
        /// </summary>
        private int WriteValueToBuffer(Span<byte> destination, object? value, Task tcs, Type expectedType, bool overrideReference = false)
        {
            if (value is int intVal)
            {
                WriteTypeValueToBuffer<int>(destination, (ushort)MessageType.Int, intVal);
                return 2 + 4;
            }
            else if (value is long longVal)
            {
                WriteTypeValueToBuffer<long>(destination, (ushort)MessageType.Int64, longVal);
                return 2 + 8;
            }
            else if (value is byte byteVal)
            {
                WriteTypeValueToBuffer<byte>(destination, (ushort)MessageType.Byte, byteVal);
                return 2 + 1;
            }
            else if (value is char charVal)
            {
                WriteTypeValueToBuffer<char>(destination, (ushort)MessageType.Char, charVal);
                return 2 + 2;
            }
            else if (value is double dblVal)
            {
                WriteTypeValueToBuffer<double>(destination, (ushort)MessageType.Double, dblVal);
                return 2 + 8;
            }
            else if (value is float floatVal)
            {
                WriteTypeValueToBuffer<float>(destination, (ushort)MessageType.Float, floatVal);
                return 2 + 4;
            }
            else if (value is bool boolVal)
            {
                WriteTypeValueToBuffer<byte>(destination, (ushort)MessageType.Bool, (byte)(boolVal ? 1 : 0));
                return 2 + 1;
            }
            else if (value is DateTime dtVal)
            {
                WriteTypeValueToBuffer<long>(destination, (ushort)MessageType.DateTime, dtVal.Ticks);
                return 2 + 8;
            }
            else if (value is string stringVal)
            {
                return WriteStringToBuffer(destination, stringVal);
            }
            else if (value is Array arrayVal)
            {
                // Elements are written with the declared element type, so in an object[] each
                // reference-type element carries its interface names.
                var arrayElementType = expectedType.GetElementType() ?? typeof(object);

                var arrayLength = arrayVal.Length;
                if (arrayLength > MaxArraySize)
                    throw new InvalidOperationException($"Cannot send arrays larger than {MaxArraySize} elements. Array length: {arrayLength}.");


                // Array header: code plus element count (6 bytes), then the elements back to back.
                WriteTypeValueToBuffer<int>(destination, (ushort)MessageType.Array, arrayLength);
                destination = destination[(sizeof(ushort) + sizeof(int))..];

                var totalBytes = 0;
                for (var i = 0; i < arrayLength; ++i)
                {
                    var bytesWritten = WriteValueToBuffer(destination, arrayVal.GetValue(i), tcs, arrayElementType);
                    destination = destination[bytesWritten..];
                    totalBytes += bytesWritten;
                }

                return 6 + totalBytes;
            }
            else if (value?.GetType().IsValueType == true && !value.GetType().IsPrimitive && value is not IEnumerator)
            {
                // Structs other than DateTime carry no type code: their instance fields are
                // written in name order, which ReadObject mirrors when the struct is the expected
                // type, so both sides must agree on field names and types. An enum's single
                // instance field makes it travel as its underlying value.
                var valueType = value.GetType();
                var fieldsInOrder = valueType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .OrderBy(_ => _.Name);

                int totalBytes = 0;

                foreach (var field in fieldsInOrder)
                {
                    var bytesWritten = WriteValueToBuffer(destination, field.GetValue(value), tcs, field.FieldType);
                    destination = destination[bytesWritten..];
                    totalBytes += bytesWritten;
                }

                return totalBytes;
            }
            else if (value is RemoteProxy legacyPinterfaceVal)
            {
                // A proxy goes back as the other process's own id under code ProxyForRemoteObject,
                // which that side resolves to its original object rather than to a new proxy.
                WriteTypeValueToBuffer<int>(destination, (ushort)MessageType.ProxyForRemoteObject, legacyPinterfaceVal.GetObjectId());
                return 2 + 4;
            }
            else if (value is RemoteObjectProxy patchedPinterfaceObject)
            {
                WriteTypeValueToBuffer<int>(destination, (ushort)MessageType.ProxyForRemoteObject, patchedPinterfaceObject.ObjectId());
                return 2 + 4;
            }
            else if (value is Delegate deleg)
            {
                // A delegate with a callback helper goes back by the helper's id; one without a
                // helper falls through and is sent as a local reference.
                var proxy = DelegateProxy.GetCallbackHelper(deleg);
                if (proxy is not null)
                {
                    WriteTypeValueToBuffer<int>(destination, (ushort)MessageType.ProxyForRemoteObject, proxy.ObjectId);
                    return 2 + 4;
                }
            }
            else if (value is null)
            {
                // Null is code 1 with a zero long, which reads back as object id 0; see
                // MessageType.
                WriteTypeValueToBuffer<long>(destination, (ushort)MessageType.Null, 0);
                return 2 + 8;
            }

            // An existing id is reused only when the object already has one and either
            // overrideReference is set or the value is a delegate; otherwise every send registers
            // the object under a new id.
            bool sendLocalObjectReference = value is Delegate;
            int objId;
            if ((!overrideReference && !sendLocalObjectReference) || !localObjReferenceCount.TryGetValue(value, out objId))
            {
                objId = GetNextObjectId();

                this.localTypeObjectIdLookup[objId] = value;
                localObjReferenceCount[value] = objId;

                // A Task sent by reference gets a watcher that reports its result to the other
                // side's RemoteTask proxy once the task finishes.
                if (value is Task tsk)
                    AddCompletionAction(tsk, value, objId, tcs);

                Log($"Generated new id {objId} for object");
            }
            else
            {
                Log($"Resolved object value to id {objId}");
            }

            // Exposed interfaces are counted only when an interface is expected; with more than
            // one, their names are sent so that the other side can build a proxy implementing all
            // of them.
            var ifaceTypes = expectedType.IsInterface ? GetObjectTypes(value.GetType()) : null;

            // Or if the type is referenced by object, also send type details ('cos it could be multiple interfaces)
            var includeIFaceInterfaceInfo = ifaceTypes?.Length > 1;
            // Long form: code, interface count, the interface names as strings, then the id; e.g.
            // two names of 3 and 4 chars take 2 + 2 + 12 + 14 + 4 = 34 bytes. An object with no
            // exposed interfaces is named as object.
            if (expectedType == typeof(object) || includeIFaceInterfaceInfo)
            {
                var typeIFaces = MemoryMarshal.Cast<byte, ushort>(destination);
                typeIFaces[0] = (ushort)MessageType.Object;

                var ifTypes = this.GetObjectTypes(value.GetType());
                if (ifTypes.Length == 0)
                    ifTypes = [typeof(object)];
                typeIFaces[1] = (ushort)ifTypes.Length;

                int retrBytes = 0;
                foreach (var ifType in ifTypes)
                {
                    var typeName = ifType?.FullName ?? "Object";
                    var bytesLength = WriteStringToBuffer(destination[(2 + 2 + retrBytes)..], typeName);
                    retrBytes += bytesLength;
                }

                var idBuf = MemoryMarshal.Cast<byte, int>(destination[(2 + 2 + retrBytes)..]);
                idBuf[0] = objId;
                return 2 + 2 + retrBytes + 4;
            }
            else
            {
                // Short form: the code and a long whose low int is 0 and whose high int is the id,
                // 10 bytes; on a little-endian machine the zero lands where the long form keeps
                // its interface count, which is how ReadObject tells the two forms apart.
                WriteTypeValueToBuffer<long>(destination, (ushort)MessageType.Object, ((long)objId) << 32);
                return 10;
            }
        }

        /// <summary>
        /// Exposed interfaces of a type in GetInterfaces order, cached under otherLock; this order
        /// is what MethodNameIndex and the sent list of interface names refer to.
        /// </summary>
        private Type[] GetObjectTypes(Type objType)
        {
            lock (otherLock)
            {
                if (!objTypes.TryGetValue(objType, out var objectitypes))
                {
                    objectitypes = objType.GetInterfaces().Where(IsIFaceInterfaceType).ToArray();
                    objTypes[objType] = objectitypes;
                }
                return objectitypes;
            }
        }

        /// <summary>
        /// Runs unobserved once a Task is sent by reference: it waits until the message carrying
        /// the task has been sent and the task has finished, then sends the result as a completion
        /// event for the task's id.
        /// </summary>
        private async Task AddCompletionAction(Task tsk, object tskObj, int objId, Task tcs)
        {
            await tcs;
            await tsk;

            var tskObjType = tskObj.GetType();

            // Result is read by reflection because the task's result type is known only at run
            // time.
            var property = tskObjType.GetProperty("Result");
            var getter = property.GetValue((Task)tskObj);

            // If this is a Task (not a Task<T>, then calling Result will result in this..
            if (getter?.GetType()?.Name == "VoidTaskResult")
                SendRemoteEvent(objId, Handle_Async_Completion_Key, [null], [typeof(object)]);
            else
                SendRemoteEvent(objId, Handle_Async_Completion_Key, [getter], [ getter?.GetType() ?? typeof(object)]);
        }

        /// <summary>
        /// Reinterprets the leading bytes as T in machine byte order; the span must hold at least
        /// sizeof(T) bytes.
        /// </summary>
        public static T ReadValue<T>(System.ReadOnlySpan<byte> p) where T : struct
        {
            return MemoryMarshal.Cast<byte, T>(p)[0];
        }

        /// <summary>
        /// Writes the two-byte type code and then the value's own bytes, the layout ReadValue reads
        /// back after the code.
        /// </summary>
        private static void WriteTypeValueToBuffer<T>(Span<byte> destination, ushort typeCode, T value) where T : struct
        {
            MemoryMarshal.Cast<byte, ushort>(destination)[0] = typeCode;
            MemoryMarshal.Write(destination[2..], ref value);
        }

        /// <summary>
        /// Reads the part of a string that follows its type code: char count, then chars. It
        /// returns 4 + 2n, and callers add the 2-byte code themselves.
        /// </summary>
        private static int DoStringCall(ReadOnlySpan<byte> typeMessage, out string value)
        {
            var lenOfStr = MemoryMarshal.Cast<byte, int>(typeMessage)[0];
            var charSpan = MemoryMarshal.Cast<byte, char>(typeMessage[4..]);
            value = charSpan[..lenOfStr].ToString();
            return 4 + lenOfStr * 2;
        }

        /// <summary>
        /// Combined interface types cached by their sorted names, with the dynamic module they are
        /// built in; shared by all listeners under typeOverloadLockObj.
        /// </summary>
        private static readonly Dictionary<string, Type> typeOverloadMap = new();
        private static ModuleBuilder? dynamicModule = null;
        private static int ifaceTypeId = 1;
        private static readonly object typeOverloadLockObj = new();

        /// <summary>
        /// A single interface is returned unchanged. For several, a type is built once per set
        /// whose ClassSemanticsMask bit equals the Interface flag, i.e. an interface extending all
        /// of them, so that one proxy can implement every interface the object was sent with.
        /// </summary>
        private static Type GetInterfaceOverloadType(Type[] ifaceTypes)
        {
            if (ifaceTypes.Length == 0)
                throw new InvalidOperationException();
            if (ifaceTypes.Length == 1)
                return ifaceTypes[0];


            // Names are sorted, so {IB, IA} and {IA, IB} share the key "IA::IB" and the same built
            // type.
            var ifaceTypeKey = string.Join("::", ifaceTypes.Select(_ => _.ToString()).OrderBy(_ => _));
            lock (typeOverloadLockObj)
            {
                if (!typeOverloadMap.TryGetValue(ifaceTypeKey, out var result))
                {
                    if (dynamicModule is null)
                    {
                        dynamicModule = AssemblyBuilder
                            .DefineDynamicAssembly(new AssemblyName(Guid.NewGuid().ToString()), AssemblyBuilderAccess.Run)
                            .DefineDynamicModule("MainModule");
                    }

                    // Interlocked.Increment gives each built type a distinct name inside the
                    // module.
                    result = dynamicModule.DefineType($"DorvetecIfcType{Interlocked.Increment(ref ifaceTypeId)}", TypeAttributes.Public | TypeAttributes.ClassSemanticsMask | TypeAttributes.Abstract, null, ifaceTypes).CreateTypeInfo();
                    typeOverloadMap[ifaceTypeKey] = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Decodes one value from the start of typeMessage and returns the bytes consumed, so
        /// callers can step through consecutive values. expectedType decides what the bytes alone
        /// cannot: nullable and struct layouts, array element types, and the interface a reference
        /// proxy implements.
        /// </summary>
        internal int ReadObject(ReadOnlySpan<byte> typeMessage, out object? value, Type? expectedType = null)
        {
            value = null;

            // For T?, a null (code 1 followed by a zero long) gives null in 10 bytes; anything
            // else is read as T.
            var underlyingnullabletype = (expectedType is null) ? null : Nullable.GetUnderlyingType(expectedType);
            if (underlyingnullabletype is not null)
            {
                // Null or boxed
                var val = MemoryMarshal.Cast<byte, ushort>(typeMessage)[0];
                if (val == (ushort)MessageType.Null && ReadValue<long>(typeMessage[2..]) == 0)
                    return 10;
                else
                    return ReadObject(typeMessage, out value, underlyingnullabletype);
            }

            // Structs are read without a leading code, field by field in name order, mirroring
            // WriteValueToBuffer; DateTime has its own code, and enumerator structs and void are
            // excluded on both sides.
            var decodeLegacy = (expectedType?.IsValueType == true && !expectedType.IsPrimitive && expectedType != typeof(DateTime) && expectedType != typeof(void) && !expectedType.GetInterfaces().Contains(typeof(IEnumerator)));
            if (decodeLegacy)
            {
                var instance = Activator.CreateInstance(expectedType!)!;
                var fieldsInOrder = expectedType!.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .OrderBy(_ => _.Name);

                int totalBytes = 0;

                foreach (var field in fieldsInOrder)
                {
                    var bytesRead = ReadObject(typeMessage, out var val, field.FieldType);
                    field.SetValue(instance, val);
                    totalBytes += bytesRead;
                    typeMessage = typeMessage[bytesRead..];
                }

                value = instance;
                return totalBytes;
            }

            // From here the value starts with its two-byte code; typeMessageShorts keeps the
            // unsliced view that the Object branch reads the interface count from.
            var typeMessageShorts = MemoryMarshal.Cast<byte, ushort>(typeMessage);
            typeMessage = typeMessage[2..];

            var type = typeMessageShorts[0];

            switch (type)
            {
                // Each return includes the 2-byte code; e.g. an Int is 2 + 4 = 6 bytes.
                case (ushort)MessageType.Int:
                    value = ReadValue<int>(typeMessage);
                    return 6;
                case (ushort)MessageType.Int64:
                    value = ReadValue<long>(typeMessage);
                    return 10;
                case (ushort)MessageType.Byte:
                    value = ReadValue<byte>(typeMessage);
                    return 3;
                case (ushort)MessageType.Char:
                    value = ReadValue<char>(typeMessage);
                    return 4;
                case (ushort)MessageType.Double:
                    value = ReadValue<double>(typeMessage);
                    return 10;
                case (ushort)MessageType.Float:
                    value = ReadValue<float>(typeMessage);
                    return 6;
                case (ushort)MessageType.Bool:
                    value = ReadValue<byte>(typeMessage) > 0;
                    return 3;
                case (ushort)MessageType.DateTime:
                    // Only ticks cross the pipe, so the kind is always Unspecified on this side.
                    value = new DateTime(ReadValue<long>(typeMessage), DateTimeKind.Unspecified);
                    return 10;
                case (ushort)MessageType.String:
                    var ret = DoStringCall(typeMessage, out var str);
                    value = str;
                    // DoStringCall's count excludes the code, hence the added 2.
                    return 2 + ret;
                case (ushort)MessageType.Array:
                    var arrayLength = ReadValue<int>(typeMessage);
                    if (arrayLength < 0 || arrayLength > MaxArraySize)
                        throw new InvalidOperationException($"Cannot receive arrays larger than {MaxArraySize} elements. Array length: {arrayLength}.");
                    typeMessage = typeMessage[sizeof(int)..];
                    // Without an expected array type, the elements go into an object[].
                    var arrayElementType = expectedType?.GetElementType() ?? typeof(object);
                    var newArr = Array.CreateInstance(arrayElementType!, arrayLength);
                    value = newArr;
                    var totalBytes = sizeof(ushort) + sizeof(int); // MessageType.Array encoding
                    for (var i = 0; i < arrayLength; ++i)
                    {
                        // For efficiency, probably shouldn't do this type resolution but can't encode the types directly.
                        var bytesRead = ReadObject(typeMessage, out var val, arrayElementType);
                        typeMessage = typeMessage[bytesRead..];
                        totalBytes += bytesRead;
                        newArr.SetValue(val, i);
                    }
                    return totalBytes;
                case (ushort)MessageType.ProxyForRemoteObject:
                    // Code 2 names an object of this side coming back; it resolves to that local
                    // object, or to null for id 0 or an id that is no longer registered.
                    var objectId = ReadValue<int>(typeMessage);
                    if (objectId == 0)
                    {
                        value = null;
                    }
                    else
                    {
                        if (this.localTypeObjectIdLookup.TryGetValue(objectId, out var result))
                        {
                            value = result;
                        }
                        else
                        {
                            value = null;
                        }
                    }
                    return 2 + 4;
                case (ushort)MessageType.Object:
                    int objId;

                    Type? ifType = null;
                    List<Type> knownIfaceTypes = [];

                    var totalIFaceBytes = 0;
                    // A nonzero second short is the interface count of the long form; zero means
                    // the short form, which is written when no names were needed.
                    if (typeMessageShorts[1] != 0)
                    {
                        // Resolve ifaces..
                        var numIFaceTypes = typeMessageShorts[1];
                        int bytesRead = 0;
                        for (int i = 0; i < numIFaceTypes; ++i)
                        {
                            // typeMessage is already past the value's code, so the first 2 skips
                            // the count and the second 2 skips the string's own code.
                            var bytesReadForStr = DoStringCall(typeMessage[(2 + bytesRead + 2)..], out var typeFullName);
                            bytesReadForStr += 2; // 2 for the string's type code (bytesreadforstr is just the size of the string)

                            bytesRead += bytesReadForStr;

                            // The configured assemblies are searched before the core ones; a name
                            // that is not an interface, or is found nowhere, is skipped.
                            foreach (var tryAssembly in this.AssemblyTypesToSearch)
                            {
                                ifType = tryAssembly.GetType(typeFullName);
                                if (ifType?.IsInterface == false)
                                    ifType = null;
                                if (ifType is not null)
                                    break;
                            }

                            if (ifType is null)
                            {
                                foreach (var tryAssembly in AllAssemblies)
                                {
                                    ifType = tryAssembly.GetType(typeFullName);
                                    if (ifType?.IsInterface == false)
                                        ifType = null;
                                    if (ifType is not null)
                                        break;
                                }
                            }

                            if (ifType is not null)
                            {
                                knownIfaceTypes.Add(ifType);
                            }
                        }

                        // With no name resolved the proxy falls back to object; several resolved
                        // names become one combined interface.
                        objId = ReadValue<int>(typeMessage[(2 + bytesRead)..]);
                        ifType = typeof(object);
                        if (knownIfaceTypes.Count > 0)
                            ifType = GetInterfaceOverloadType(knownIfaceTypes.ToArray());

                        totalIFaceBytes = 2 + 2 + bytesRead + 4;
                    }
                    else
                    {
                        // Short form: the id is the high int of the long, and the expected type
                        // decides which interface the proxy gets.
                        objId = (int)(ReadValue<long>(typeMessage) >> 32);
                        ifType = expectedType;
                        totalIFaceBytes = 2 + 8;
                    }

                    if (objId == 0)
                    {
                        value = null;
                    }
                    else
                    {
                        object? resVal = null;
                        // One proxy per remote id while it is alive, so repeated returns of the
                        // same remote object give the same proxy by reference.
                        if (!this.remoteIdToProxy.TryGetValue(objId, out var existingValue) || existingValue.Target is null)
                        {
                            if (createRemoteObjectProxy is not null)
                                resVal = createRemoteObjectProxy(ifType ?? typeof(object), this, objId);

                            if (resVal is null)
                            {
                                // Built-in proxies are chosen by interface: delegates, Task,
                                // Task<T>, plain object, and otherwise a DispatchProxy over the
                                // interface. The RemoteTask proxies are the ones that completion
                                // events complete.
                                if (ifType is not null && typeof(Delegate).IsAssignableFrom(ifType))
                                {
                                    resVal = DelegateProxy.Create(ifType, this, objId);
                                }
                                else if (ifType is not null && ifType == typeof(Task))
                                {
                                    resVal = new RemoteTask<object>(this, objId);
                                }
                                else if (ifType is not null && ifType.IsGenericType && ifType.GetGenericTypeDefinition().IsAssignableFrom(typeof(Task<>)))
                                {
                                    resVal = Activator.CreateInstance(typeof(RemoteTask<>).MakeGenericType(ifType.GetGenericArguments()), this, objId);
                                }
                                else if (ifType == typeof(object))
                                {
                                    resVal = new RemoteObjectProxy(objId, this);
                                }
                                else
                                {
                                    var instance = (RemoteProxy)RemoteProxy.Create(ifType ?? typeof(object));
                                    instance.SetObjectId(objId);
                                    instance.Listener = this;
                                    instance.SetLog(Log);
                                    // The proxy's interface list must be in the order the other
                                    // side uses to resolve MethodNameIndex.
                                    if (knownIfaceTypes.Count > 0)
                                        instance.SetAssemblyTypeIndex(knownIfaceTypes.ToArray());
                                    else
                                        instance.SetAssemblyTypeIndex([ifType ?? typeof(object)]);
                                    resVal = instance;
                                }
                            }

                            // Stored weakly, so the proxy can still be collected and its finalizer
                            // can report the drop.
                            this.remoteIdToProxy[objId] = new(resVal);
                        }
                        else
                        {
                            resVal = existingValue.Target;
                        }

                        value = resVal;
                    }
                    return totalIFaceBytes;
                default:
                    // An unknown code ends decoding; the exception reaches whoever called
                    // ReadObject, either the serving task or Redirect.
                    throw new InvalidOperationException($"Cannot resolve type code {type}");
            }
        }

        private int GetNextObjectId() => Interlocked.Increment(ref nextObjectId);

        public int NextCallId() => Interlocked.Increment(ref nextCallId);

        /// <summary>
        /// Gets the number of objects currently available via this instance. 
        /// </summary>
        public int GetLocalObjectCount()
        {
            return localTypeObjectIdLookup.Count;
        }
        /// <summary>
        /// Gets the number of remote objects active and being referenced by code. Remote
        /// objects are values returned from this side and originating from the other side of the listener.
        /// </summary>
        public int GetRemoteReferenceCount()
        {
            return remoteIdToProxy.Count;
        }

        /// <summary>
        /// Frames a reply: kind and call id as two ints, then one encoded value; returns the total
        /// length.
        /// </summary>
        private int WriteTypeAndRetvalMessage(Span<byte> buffer, int callId, object? retVal, Task messageSendingTask, Type returnType, ProcessNodeKind purpose = ProcessNodeKind.MethodCallResult)
        {
            var asInts = MemoryMarshal.Cast<byte, int>(buffer);
            asInts[0] = (byte)purpose;
            asInts[1] = callId;

            var retvalLen = WriteValueToBuffer(buffer[(2 * sizeof(int))..], retVal, messageSendingTask, returnType);
            return 2 * sizeof(int) + retvalLen;
        }

        public T? GetRemoteObject<T>()
        {
            // Asks the other side for its user state with object id 0 and method key -1, which its
            // Redirect answers from UserState.
            return (T?)CallRemoteMethod(0, new MethodIdentifier(-1, 0, -1), null, typeof(T), null);
        }

        /// <summary>
        /// Writes the 24-byte MethodCall header and then each argument with its declared parameter
        /// type, and blocks in AwaitReturn for the reply. Arguments are written only when argTypes
        /// is given as well.
        /// </summary>
        public object? CallRemoteMethod(int objectId, MethodIdentifier callInfo, object?[]? args, Type expectedReturnType, Type[]? argTypes, bool overrideReference = false)
        {
            var callId = NextCallId();

            // 256 Ki ints are the same 1 MiB as the receive buffer.
            using var rentedBuffer = MemoryPool<int>.Shared.Rent(256 * 1024);
            var asInts = rentedBuffer.Memory.Span;

            asInts[0] = (int)ProcessNodeKind.MethodCall;
            asInts[1] = callId;
            asInts[2] = objectId;
            asInts[3] = callInfo.MethodNameIndex;
            asInts[4] = callInfo.PaddingLength;
            asInts[5] = callInfo.MethodKey;

            var dataInBytes = 24;
            var buf = MemoryMarshal.Cast<int, byte>(rentedBuffer.Memory.Span);
            var str = buf[dataInBytes..];
            // Passed to WriteValueToBuffer and completed after sending, so Tasks passed as
            // arguments report their completion only after this message.
            var messageSendingTask = new TaskCompletionSource<object?>();
            if (args is not null && argTypes is not null)
            {
                int argTypeIndex = 0;
                foreach (var arg in args)
                {
                    var size = WriteValueToBuffer(str, arg, messageSendingTask.Task, argTypes[argTypeIndex], overrideReference);
                    str = str[size..];
                    dataInBytes += size;
                    argTypeIndex++;
                }
            }

            Log($"CallRemoteMethod - id {callId}");
            var ret = AwaitReturn(callId, expectedReturnType, buf, dataInBytes, messageSendingTask);

            return ret;
        }

        /// <summary>
        /// Default of 15 minutes for each outgoing call or event to be answered.
        /// </summary>
        private TimeSpan remoteCallResponseTimeout = TimeSpan.FromMinutes(15);

        public TimeSpan GetResponseTimeout()
        {
            return remoteCallResponseTimeout;
        }

        public void SetResponseTimeout(TimeSpan value)
        {
            remoteCallResponseTimeout = value;
        }

        /// <summary>
        /// Registers the pending call before sending, so that a reply arriving at once still finds
        /// it, then waits for the reply or the timeout. Timeout and listener cancellation both
        /// throw TimeoutException, and a MethodCallException reply rethrows here as
        /// RemoteException.
        /// </summary>
        public object? AwaitReturn(int callId, Type expectedReturnType, ReadOnlySpan<byte> buffer, int bufferLen, TaskCompletionSource<object?> messageSentTCS)
        {
            var tcs = new TaskCompletionSource<object?>();

            currentMethodCalls[callId] = (expectedReturnType, tcs);
            {
                dorvetecSocket.PutMessage(buffer[..bufferLen]);
                messageSentTCS.SetResult(null);
                var taskDelay = Task.Delay(GetResponseTimeout(), cts.Token);

                // Actually wait for the task to resolve (will re-throw any exceptions that occurred during the operation)
                if (Task.WhenAny(tcs.Task, taskDelay).GetAwaiter().GetResult() == taskDelay)
                {
                    currentMethodCalls.TryRemove(callId, out _);
                    throw new TimeoutException($"Timed out waiting for remote method call {callId} to complete.");
                }
                var ret = tcs.Task.GetAwaiter().GetResult();

                currentMethodCalls.TryRemove(callId, out _);
                Log($"Removing method call id '{callId}'");

                return ret;
            }
        }

        /// <summary>
        /// Same request-and-wait pattern as a method call, with a 16-byte header; returns once the
        /// other side acknowledges with RemoteEventResult. When args is given, argTypes must have
        /// one entry per argument.
        /// </summary>
        public void SendRemoteEvent(int objectId, int callKey, object?[]? args, Type[]? argTypes)
        {
            var callId = NextCallId();

            using var bufferRented = MemoryPool<int>.Shared.Rent(256 * 1024);

            var intarr = bufferRented.Memory.Span;
            intarr[0] = (int)ProcessNodeKind.RemoteEvent;
            intarr[1] = callId;
            intarr[2] = objectId;
            intarr[3] = callKey;

            var dataInBytes = 16;
            var buf = MemoryMarshal.Cast<int, byte>(bufferRented.Memory.Span);
            var str = buf[16..];
            var messageSentTCS = new TaskCompletionSource<object?>();
            if (args is not null)
            {
                int argTypeIndex = 0;
                foreach (var arg in args)
                {
                    var size = WriteValueToBuffer(str, arg, messageSentTCS.Task, argTypes![argTypeIndex], false);
                    str = str[size..];
                    dataInBytes += size;
                    argTypeIndex++;
                }
            }

            var tcs = new TaskCompletionSource<object?>();

            remoteEventCallTCS[callId] = tcs;
            dorvetecSocket.PutMessage(buf[..dataInBytes]);
            messageSentTCS.SetResult(null);
            var taskDelay = Task.Delay(GetResponseTimeout(), cts.Token);
            // Actually wait for the task to resolve (will re-throw any exceptions that occurred during the operation)
            if (Task.WhenAny(tcs.Task, taskDelay).GetAwaiter().GetResult() == taskDelay)
            {
                remoteEventCallTCS.TryRemove(callId, out _);
                throw new TimeoutException($"Timed out waiting for remote event call {callId} to complete.");
            }
            tcs.Task.GetAwaiter().GetResult();

            remoteEventCallTCS.TryRemove(callId, out _);
        }

        public void NotifyReferenceDropped(int objId)
        {
            // Forgets the proxy for the id and tells the other side, which removes its local
            // object; no reply is awaited.
            Log($"Notifying for remote reference drop of object {objId}");
            remoteIdToProxy.TryRemove(objId, out _);
            var eventId = NextCallId();
            using var rentedBuffer = MemoryPool<int>.Shared.Rent(256 * 1024);
            var intarr = rentedBuffer.Memory.Span;
            intarr[0] = (int)ProcessNodeKind.DropReference;
            intarr[1] = eventId;
            intarr[2] = objId;

            // Twelve bytes: kind, event id and object id.
            var dataInBytes = sizeof(int) + sizeof(int) + sizeof(int);
            var buf = MemoryMarshal.Cast<int, byte>(rentedBuffer.Memory.Span);
            dorvetecSocket.PutMessage(buf[..dataInBytes]);
        }

        /// <summary>
        /// Decides whether a type may be exposed or named. Object, void, string, enums and
        /// primitives always qualify, as do types from the configured assemblies and the core
        /// non-generic interfaces; the core generic ones qualify when every type argument does,
        /// checked recursively.
        /// </summary>
        private bool IsIFaceInterfaceType(Type potentiallyISerializeableType)
        {
            if (potentiallyISerializeableType == typeof(object) ||
                potentiallyISerializeableType == typeof(void) ||
                potentiallyISerializeableType == typeof(string))
                return true;

            if (potentiallyISerializeableType.IsEnum)
                return true;

            if (potentiallyISerializeableType.IsPrimitive)
                return true;

            if (this.AssemblyTypesToSearch.Contains(potentiallyISerializeableType.Assembly))
                return true;

            foreach (var pt in PrimitiveTypes)
            {
                if (potentiallyISerializeableType == pt)
                    return true;
            }

            if (potentiallyISerializeableType.IsGenericType)
            {
                var genTypeDef = potentiallyISerializeableType.GetGenericTypeDefinition();
                if (genTypeDef is not null)
                {
                    foreach (var pt in GenericPrimitiveTypes)
                    {
                        if (genTypeDef == pt)
                        {
                            var iftypes = potentiallyISerializeableType.GetGenericArguments();
                            foreach (var itt in iftypes)
                            {
                                if (!IsIFaceInterfaceType(itt))
                                    return false;
                            }

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares objects by identity, so that reference counts are kept per object even where
        /// a type overrides Equals.
        /// </summary>
        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new();

            public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);

            /// <summary>
            /// Identity hash to match ReferenceEquals, regardless of any GetHashCode override.
            /// </summary>
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}

namespace Presentation
{
    /// <summary>
    /// Calls the methods of a local object that the other process asks for, found by reflection.
    /// A call names its method by the index of the declaring interface in the object's list of
    /// interfaces (MethodNameIndex), a hash of that interface's name that both processes compute
    /// alike (PaddingLength) and the method's metadata token (MethodKey); with no interfaces the
    /// index is -1 and the hash 0, and only the methods of object are reached.
    /// </summary>
    internal class ReflectionCaller : IRemoteCaller
    {
        /// <summary>The methods of each type's interfaces (and object's public ones), by declaring type and token.</summary>
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<(Type, int), MethodInfo>> methodsByType = new ConcurrentDictionary<Type, ConcurrentDictionary<(Type, int), MethodInfo>>();

        /// <summary>
        /// The type the caller was built for; for a delegate type, every call goes through Invoke.
        /// </summary>
        private readonly Type rawType;

        private readonly RemotingListener listener;

        /// <summary>
        /// Exposed interfaces of rawType, used when CallMethod is given no list of its own.
        /// </summary>
        private readonly Type[] validInterfaces;

        private readonly Action<string> log;

        public ReflectionCaller(Type type, RemotingListener listener, Type[] validInterfaces, Action<string> log)
        {
            this.rawType = type;
            this.listener = listener;
            this.validInterfaces = validInterfaces;
            this.log = log;
        }

        public object CallMethod(object target, MethodIdentifier method, Type[] argumentTypes, ReadOnlySpan<byte> messageArgs, out Type returnType)
        {
            bool isDelegate = typeof(Delegate).IsAssignableFrom(rawType);
            // A delegate is always called through Invoke, whatever the call names.
            MethodInfo methodInfo = isDelegate ? rawType.GetMethod("Invoke") : ResolveMethod(rawType, method, argumentTypes ?? validInterfaces);

            log?.Invoke($"Calling local {methodInfo.Name} on {target.GetType().Name}");

            // The declared return type, not the runtime type of the value, steers how the reply is
            // encoded.
            returnType = methodInfo.ReturnType;
            ParameterInfo[] parameters = methodInfo.GetParameters();
            object[] arguments = new object[parameters.Length];
            // The arguments stand one after the other in parameter order.
            for (int i = 0; i < parameters.Length; i++)
            {
                // Each ReadObject returns its size, so the slice advances to the next argument;
                // the parameter's declared type decides how its bytes are read.
                int read = listener.ReadObject(messageArgs, out object argument, parameters[i].ParameterType);
                arguments[i] = argument;
                messageArgs = messageArgs.Slice(read);
            }

            if (isDelegate)
            {
                // The listener's invokingDelegateFunc may bracket a delegate's invocation; a null
                // disposable leaves the call unwrapped.
                using (listener.GetAsyncCompletionWrappedDesposable(target))
                {
                    return methodInfo.Invoke(target, arguments);
                }
            }
            return methodInfo.Invoke(target, arguments);
        }

        /// <summary>The identifier the other process finds a method by, for the given list of interfaces.</summary>
        internal static MethodIdentifier IdentifierFor(MethodInfo method, Type[] validInterfaces)
        {
            // With no listed interfaces, only object's methods are addressed, by token alone.
            if (validInterfaces == null || validInterfaces.Length == 0)
            {
                return new MethodIdentifier(-1, 0, method.MetadataToken);
            }
            // The method's declaring interface is looked up in the list; its position and name
            // hash travel with the token.
            int interfaceIndex = Array.IndexOf(validInterfaces, method.DeclaringType);
            // A method of no listed interface keeps index -1 and hash 0, which the other side refuses.
            int interfaceHash = interfaceIndex >= 0 ? NameHash(validInterfaces[interfaceIndex].ToString()) : 0;
            return new MethodIdentifier(interfaceIndex, interfaceHash, method.MetadataToken);
        }

        private static MethodInfo ResolveMethod(Type objectType, MethodIdentifier method, Type[] validInterfaces)
        {
            (Type, int) key;
            // Keys pair the declaring type with the token, since metadata tokens are unique only
            // within one module.
            if (validInterfaces.Length == 0)
            {
                key = (typeof(object), method.MethodKey);
            }
            else
            {
                // Both the index and the name hash must match the listed interface.
                if (method.MethodNameIndex < 0 || method.MethodNameIndex >= validInterfaces.Length)
                    throw new InvalidOperationException("Invalid method call.");
                Type interfaceType = validInterfaces[method.MethodNameIndex];
                // The hash is recomputed from this side's interface name, so when the two
                // processes order their interfaces differently the call is refused rather than
                // sent to another interface's method.
                if (NameHash(interfaceType.ToString()) != method.PaddingLength)
                    throw new InvalidOperationException("Invalid method call.");
                key = (interfaceType, method.MethodKey);
            }

            // An unknown method is refused with the same message as a bad index or hash.
            if (!MethodsOf(objectType).TryGetValue(key, out MethodInfo result))
                throw new InvalidOperationException("Invalid method call.");
            return result;
        }

        private static ConcurrentDictionary<(Type, int), MethodInfo> MethodsOf(Type type)
        {
            // Built once per type and shared by all callers.
            return methodsByType.GetOrAdd(type, t =>
            {
                var methods = new ConcurrentDictionary<(Type, int), MethodInfo>();
                // Equals, GetHashCode and ToString are reached on every object; otherwise only
                // interface methods are.
                foreach (MethodInfo objectMethod in new[] { nameof(object.Equals), nameof(object.GetHashCode), nameof(object.ToString) }
                    .Select(name => typeof(object).GetMethod(name, BindingFlags.Public | BindingFlags.Instance)))
                {
                    methods[(objectMethod.DeclaringType, objectMethod.MetadataToken)] = objectMethod;
                }
                // All interfaces of the type are collected, not only the exposed ones; the index
                // check in ResolveMethod limits which of them can be reached.
                foreach (Type interfaceType in t.GetInterfaces())
                {
                    foreach (MethodInfo interfaceMethod in interfaceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        methods[(interfaceMethod.DeclaringType, interfaceMethod.MetadataToken)] = interfaceMethod;
                    }
                }
                return methods;
            });
        }

        /// <summary>A hash of a type name that is the same in every process (string.GetHashCode is not).</summary>
        private static int NameHash(string text)
        {
            // Keeps two running hashes over the even and odd characters, wrapping on overflow;
            // e.g. for "ABC", hash1 takes 'A' and 'C', hash2 takes 'B', and the loop stops after
            // 'C'.
            unchecked
            {
                int hash1 = 352654597;
                int hash2 = hash1;
                for (int i = 0; i < text.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ text[i];
                    if (i == text.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ text[i + 1];
                }
                return hash1 + (hash2 * 1566083941);
            }
        }
    }
}

namespace Presentation
{
    /// <summary>
    /// Stands for an object of the other process behind one of its interfaces: each call of the
    /// interface is sent to the other process and its result returned.
    /// </summary>
    public class RemoteProxy : DispatchProxy
    {
        /// <summary>
        /// The generic DispatchProxy.Create with two type arguments, looked up once so Create can
        /// close it over an interface type known only at run time.
        /// </summary>
        private static readonly MethodInfo CreateMethod = typeof(DispatchProxy).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(method => method.Name == nameof(DispatchProxy.Create) && method.IsGenericMethodDefinition && method.GetGenericArguments().Length == 2);

        /// <summary>
        /// The id of the represented object in the other process's registry.
        /// </summary>
        private int objectId;

        /// <summary>
        /// Empty until set, in which case calls are named by token alone.
        /// </summary>
        private Type[] validInterfaces = Array.Empty<Type>();

        /// <summary>
        /// Does nothing until SetLog supplies the listener's Log.
        /// </summary>
        private Action<string> log = message => { };

        /// <summary>The listener the calls go through; it must be set before the first call.</summary>
        internal RemotingListener Listener { get; set; }

        /// <summary>A proxy implementing the interface (or object's methods alone for object).</summary>
        public static object Create(Type interfaceType)
        {
            // net48's DispatchProxy has only the generic Create<TInterface, TProxy>.
            return CreateMethod.MakeGenericMethod(interfaceType, typeof(RemoteProxy)).Invoke(null, null);
        }

        /// <summary>Collection of the proxy lets the other process release its object.</summary>
        ~RemoteProxy()
        {
            // Listener is null when ReadObject never completed this proxy, and then nothing is
            // sent.
            Listener?.NotifyReferenceDropped(objectId);
        }

        public int GetObjectId() => objectId;

        public void SetObjectId(int id) => objectId = id;

        public void SetLog(Action<string> value) => log = value;

        /// <summary>The interfaces the calls are named against, in the order the other process lists them.</summary>
        public void SetAssemblyTypeIndex(Type[] interfaces) => validInterfaces = interfaces;

        /// <summary>
        /// Every interface call, property accessors included, becomes a blocking CallRemoteMethod
        /// with the method's parameter types and return type; the result is whatever ReadObject
        /// decoded for that return type.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (Listener == null || targetMethod == null)
                throw new InvalidOperationException("No listener assigned");

            MethodIdentifier method = ReflectionCaller.IdentifierFor(targetMethod, validInterfaces);
            log($"Calling remote method '{targetMethod.Name}' with return type '{targetMethod.ReturnType}'...");
            return Listener.CallRemoteMethod(objectId, method, args, targetMethod.ReturnType, targetMethod.GetParameters().Select(p => p.ParameterType).ToArray(), false);
        }
    }
}
