/*
 * Carries calls, events and object references between two peers over an IMessageTransport, with
 * each side running one Listener. Run loops on WaitForRemoteMessage, which reads one framed
 * message, uses its first int as the message type and hands incoming calls and events to
 * thread-pool tasks. Those tasks reply through CreateReturnMessage and WriteValue. Outgoing calls
 * go through CallRemoteMethod and NotifyEventInvoked, which register a TaskCompletionSource under
 * a fresh id, send, and block until the receive loop completes it or RemoteCallTimeout passes.
 * WriteValue and ReadValue form the value codec. Objects that cannot be copied travel as integer
 * ids kept in the local and remote object maps.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace DalroBex
{
    public partial class Listener : IDisposable
    {
        /// <summary>
        /// Static, so switching it affects the DebugLog output of every Listener in the process at
        /// once.
        /// </summary>
        public static bool DoDebugLogging { get; set; } = false;

        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// Bounds how long CallRemoteMethod and NotifyEventInvoked block for a reply; when it
        /// expires the pending entry is removed and a TimeoutException is thrown.
        /// </summary>
        public TimeSpan RemoteCallTimeout { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Every hook is optional: without createRemoteObjectProxy the built-in proxy types are
        /// used, and without resolveObjectMethodCaller an ObjectMethodCaller is built per type. A
        /// null assembly list becomes empty, leaving only the always-allowed interfaces usable.
        /// </summary>
        public Listener(
            IMessageTransport messageTransport,
            Func<Type, Listener, int, object>? createRemoteObjectProxy = null,
            Func<Type, IObjectMethodCaller>? resolveObjectMethodCaller = null,
            Assembly[] validInterfaceAssemblies = null,
            Func<object, IDisposable>? invokingDelegateFunc = null
            )
        {
            this.MessageTransport = messageTransport;
            this.CreateRemoteObjectProxy = createRemoteObjectProxy;
            this.ResolveObjectMethodCallerFunc = resolveObjectMethodCaller;
            this.ValidInterfaceAssemblies = validInterfaceAssemblies ?? Array.Empty<Assembly>();
            this.InvokingDelegateFunc = invokingDelegateFunc;

            // Written on every construction, independent of DoDebugLogging.
            Console.WriteLine($"Listener running on .NET version {Environment.Version} (CLR {RuntimeInformation.FrameworkDescription})");
        }

        /// <summary>
        /// Cancelled by Dispose; this stops the Run loop, is passed to GetMessage, and cancels the
        /// timeout delays so blocked callers wake with a TimeoutException instead of waiting the
        /// full timeout.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private IMessageTransport? MessageTransport { get; }
        private Func<Type, Listener, int, object>? CreateRemoteObjectProxy { get; }
        private Func<Type, IObjectMethodCaller>? ResolveObjectMethodCallerFunc { get; }

        /// <summary>
        /// Interfaces from these assemblies may be advertised in outgoing references and resolved
        /// by name from incoming ones; anything else is dropped from the interface lists.
        /// </summary>
        private Assembly[] ValidInterfaceAssemblies { get; }

        private Func<object, IDisposable>? InvokingDelegateFunc {get;}

        internal ObjectMethodIdResolver ObjectMethodIdResolver { get; } = new ObjectMethodIdResolver();

        private object _typeToObjectMethodCallerLock = new object();
        /// <summary>
        /// One caller per concrete runtime type, created on first use by ResolveObjectMethodCaller
        /// and reused for every later call on that type.
        /// </summary>
        private Dictionary<Type, IObjectMethodCaller> _typeToObjectMethodCaller = new Dictionary<Type, IObjectMethodCaller>();

        private object _valueToToInterfaceTypesLock = new object();
        /// <summary>
        /// Cache of the filtered interface list per runtime type, filled by
        /// GetInterfaceTypesFromValueType.
        /// </summary>
        private Dictionary<Type,Type[]> _valueToToInterfaceTypes = new Dictionary<Type, Type[]>();

        /// <summary>
        /// Every send and receive rents a buffer of this size, so a whole serialized message must
        /// fit; writing past the end of the span throws rather than splitting the message.
        /// </summary>
        private const int MAX_MESSAGE_SIZE_BYTES = 1024 * 1024; // 1 MB. Makes it easier for one side to report problems without trying to be too clever with estimating the needed size.

        /// <summary>
        /// Combined with object id 0, marks a request for RootObject instead of a call on a
        /// registered object.
        /// </summary>
        private const int GET_ROOT_OBJECT_METHOD_ID = -1;
        /// <summary>
        /// Event id sent against a Task's object id once that task finishes; the receiver uses it
        /// to complete its RemoteTask proxy.
        /// </summary>
        private const int TASK_COMPLETE_EVENT_ID = -100;
        /// <summary>
        /// Checked both when writing and when reading arrays, so neither side builds or accepts
        /// more elements than this.
        /// </summary>
        private const int MAX_ARRAY_LENGTH = 128; // Let's keep things reasonable.

        /// <summary>
        /// Non-generic interfaces that may always be exposed, whatever ValidInterfaceAssemblies
        /// holds.
        /// </summary>
        private static readonly Type[] AlwaysAllowedInterfaces = new Type[]
        {
            typeof(IDisposable),
            typeof(System.Collections.IEnumerable),
            typeof(System.Collections.IEnumerator),
            typeof(System.Collections.IDictionary),
            typeof(System.Collections.ICollection),
            typeof(System.Collections.IList),
        };

        /// <summary>
        /// Generic definitions that are allowed when every type argument is itself allowed;
        /// KeyValuePair is a struct, but it is listed so that arguments such as
        /// IEnumerable&lt;KeyValuePair&lt;string, int&gt;&gt; pass the recursive check.
        /// </summary>
        private static readonly Type[] AlwaysAllowedGenericInterfaces = new Type[]
        {
            typeof(System.Collections.Generic.IEnumerable<>),
            typeof(System.Collections.Generic.IEnumerator<>),
            typeof(System.Collections.Generic.IDictionary<,>),
            typeof(System.Collections.Generic.ICollection<>),
            typeof(System.Collections.Generic.IList<>),
            typeof(System.Collections.Generic.KeyValuePair<,>),
        };

        /// <summary>
        /// Assemblies that define the always-allowed types, searched as a fallback when resolving
        /// interface names received from the other side.
        /// </summary>
        private static readonly Assembly[] AlwaysAllowedInterfacesAssemblies = AlwaysAllowedInterfaces.Select(t => t.Assembly).Concat(AlwaysAllowedGenericInterfaces.Select(t => t.Assembly)).Distinct().ToArray();

        /// <summary>
        /// Static and shared by all listeners; it is incremented before use, so the first generated
        /// interface type gets suffix 2.
        /// </summary>
        private static int NEXT_TYPE_ID = 1;
        /// <summary>
        /// Created lazily on first need inside GetOrCreateTypeFromInterfaceTypes, under
        /// _interfacesTypesToTypeMapLock.
        /// </summary>
        private static ModuleBuilder _moduleBuilder;

        private static object _interfacesTypesToTypeMapLock = new object();
        /// <summary>
        /// Keys are the sorted, "::"-joined names of an interface set, so the same set in any order
        /// maps to one generated type.
        /// </summary>
        private static Dictionary<string,Type> _interfacesTypesToTypeMap = new Dictionary<string, Type>();

        /// <summary>
        /// Incremented before use, so the first local object id is 101; id 0 never names an object
        /// and is read as null or as the root target.
        /// </summary>
        private int _localObjectId = 100;
        /// <summary>
        /// Shared counter for method calls, event calls and drop notices; the first id handed out
        /// is 11.
        /// </summary>
        private int _methodCallId = 10;
        /// <summary>
        /// Forward half of the local object registry: id to object that the other side may call.
        /// Entries leave only on a RemoteReferenceDropped message.
        /// </summary>
        private ConcurrentDictionary<int, object> _idToLocalObjects = new ConcurrentDictionary<int, object>();
        /// <summary>
        /// Reverse half, keyed by reference identity so two distinct objects that compare Equal
        /// still get separate ids.
        /// </summary>
        private ConcurrentDictionary<object, int> _localObjectsToId = new ConcurrentDictionary<object, int>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Proxies are held weakly so they can be collected; a dead entry is replaced the next time
        /// that id arrives.
        /// </summary>
        private ConcurrentDictionary<int, WeakReference> _idToRemoteObjects = new ConcurrentDictionary<int, WeakReference>();
        /// <summary>
        /// Pending outgoing calls: the expected return type used to decode the reply, and the
        /// source the waiting caller blocks on.
        /// </summary>
        private ConcurrentDictionary<int, (Type,TaskCompletionSource<object>)> _methodCallIdToReturnValueCompletion = new ConcurrentDictionary<int, (Type,TaskCompletionSource<object>)>();
        /// <summary>
        /// Pending outgoing events, completed when the matching RemoteEventReturn arrives.
        /// </summary>
        private ConcurrentDictionary<int, TaskCompletionSource<object>> _eventCallIdToReturnValueCompletion = new ConcurrentDictionary<int, TaskCompletionSource<object>>();

        /// <summary>
        /// Handed back for a root request; it may be null, in which case the caller receives null.
        /// </summary>
        public object? RootObject { get; set; }

        /// <summary>
        /// Cancellation comes first so the loop and pending waits see it; the transport is disposed
        /// only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();

            (this.MessageTransport as IDisposable)?.Dispose();
        }

        /// <summary>
        /// The root must be set before the connection is accepted, because the peer's first request
        /// may be for it; Run then blocks this thread.
        /// </summary>
        public void RunWithRootObject(object rootObject)
        {
            this.RootObject = rootObject;
            this.MessageTransport.WaitForConnection();
            Run();
        }

        /// <summary>
        /// Blocks until cancellation, until a read returns no bytes, or until an unrecognised
        /// message type arrives. Replies to this side's own calls are only delivered here, so
        /// outgoing calls must not be made from the thread that runs this loop.
        /// </summary>
        public void Run()
        {
            while (_cts.IsCancellationRequested == false)
            {
                if (WaitForRemoteMessage() == false)
                {
                    Console.WriteLine("Did not receive message. Closing.");
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when no hook was supplied; a using statement over a null result does
        /// nothing.
        /// </summary>
        internal IDisposable NotifyInvokingDelegate(object del)
        {
            return this.InvokingDelegateFunc?.Invoke(del);
        }

        /// <summary>
        /// Formats as available/max worker threads, then "|", then available/max completion-port
        /// threads, for example 32760/32767|1000/1000.
        /// </summary>
        private static string ThreadPoolInformation
        {
            get
            {
                ThreadPool.GetAvailableThreads(out var worker, out var completion);
                ThreadPool.GetMaxThreads(out var maxWorker, out var maxCompletion);
                return $"{worker}/{maxWorker}|{completion}/{maxCompletion}";
            }
        }

        /// <summary>
        /// Prefixes each line with the listener Name, a minutes:seconds.milliseconds UTC stamp and
        /// the thread-pool counts.
        /// </summary>
        private void DebugLog(string message)
        {
            if (DoDebugLogging == false)
                return;

            Console.WriteLine($"[{Name}] [{DateTime.UtcNow.ToString("mm:ss.fff")}] [{ThreadPoolInformation}] {message}");
        }

        /// <summary>
        /// Reads exactly one message and acts on it by type. It returns false only for an empty
        /// read or an unknown type, which ends Run. Incoming calls and events are answered on
        /// thread-pool tasks. Replies and drop notices are handled inline.
        /// </summary>
        private bool WaitForRemoteMessage()
        {
            // Pooled memory is returned when this method exits, which happens before any task it
            // starts has finished.
            using var destinationOwner = MemoryPool<byte>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES);
            Span<byte> destination = destinationOwner.Memory.Span;

            // A zero-length read is treated as the connection having closed.
            var bytesRead = MessageTransport.GetMessage(destination, _cts.Token);
            if (bytesRead == 0)
            {
                return false;
            }

            var readByteView = destination.Slice(0, bytesRead);

            // Reinterprets the start of the message as ints; every message type begins with at
            // least two ints: the type and an id.
            var readIntView = MemoryMarshal.Cast<byte, int>(readByteView);
            if (readIntView[0] == (int)MessageTypes.MethodCall)
            {
                // remote method call in a form like o.Method(...)

                var methodCallId = readIntView[1];

                var objectid = readIntView[2];
                var interfaceIndex = readIntView[3];
                var interfaceTypeNameHash = readIntView[4];
                var methodid = readIntView[5];

                // The MethodCall header is six ints (24 bytes), so the arguments start at byte 24.
                // They are copied to an array because the pooled buffer is returned before the
                // task below reads them.
                var messageBytes = readByteView.Slice(3 * 4 + 3 * 4).ToArray();
                DebugLog($"MethodCall for call {methodCallId}, object {objectid}, method {methodid}");

                // Rebuilt from the header so the caller can locate the interface and method the
                // sender encoded.
                var methodRef = new MethodReference(interfaceIndex, interfaceTypeNameHash, methodid);

#pragma warning disable CS4014
                DebugLog($"Before handling MethodCall for call {methodCallId}, object {objectid}, method {methodid}");
                // Handled off the loop so reading continues; a handler that calls back to the
                // other side needs this loop free to receive its reply.
                Task.Run(() =>
                {
                    try
                    {
                        DebugLog($"Handling MethodCall for call {methodCallId}, object {objectid}, method {methodid}");

                        object? retVal = null;
                        Type retValType = typeof(void);

                        Exception? returnException = null;
                        // The root request is recognised only by object id 0 together with the
                        // GET_ROOT_OBJECT_METHOD_ID method slot.
                        if (objectid == 0 && methodid == GET_ROOT_OBJECT_METHOD_ID)
                        {
                            // Special case - if we are referencing objectid 0 and methodid GET_ROOT_OBJECT_METHOD_ID then we need to return the root item or null.
                            retVal = this.RootObject;
                            // Uses the root's runtime class as the declared type, so WriteValue
                            // sends it in the short reference form; a null root is written as
                            // typeof(object) with a null value.
                            retValType = this.RootObject?.GetType() ?? typeof(object);
                        }
                        else
                        {
                            try
                            {
                                // An id the other side holds but this side has dropped throws
                                // KeyNotFoundException here, which the outer catch turns into an
                                // exception reply.
                                var resolvedObject = _idToLocalObjects[objectid];
                                var objectMethodCaller = this.ResolveObjectMethodCaller(resolvedObject.GetType());
                                var interfaceTypes = GetInterfaceTypesFromValueType(resolvedObject.GetType());
                                try
                                {
                                    // The caller decodes the argument bytes itself and reports the
                                    // declared return type through retValType, which drives how
                                    // WriteValue encodes the result.
                                    retVal = objectMethodCaller.CallMethod(resolvedObject, methodRef, interfaceTypes, messageBytes, out retValType);
                                }
                                catch (Exception ex)
                                {
                                    returnException = ex;

                                    // We don't want to expose the wrapper exception. What the user actually wants is going to be the inner exception.
                                    if (returnException is TargetInvocationException tie && tie.InnerException != null)
                                    {
                                        returnException = tie.InnerException;
                                    }
                                    // Exception replies always carry a single string, since the
                                    // reader of a MethodCallException decodes its payload as a
                                    // string.
                                    retVal = $"Message: {returnException.Message}. Stack trace: {returnException.StackTrace}";
                                    retValType = typeof(string);
                                }
                            }
                            catch (Exception ex)
                            {
                                returnException = ex;
                                retVal = $"Exception resolving method call for local object. Message: {ex.Message}";
                                retValType = typeof(string);
                            }
                        }

                        using var messageMemoryOwner = MemoryPool<byte>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES);
                        var finalByteView = messageMemoryOwner.Memory.Span;
                        // Completed only after PutMessage. If the result is a Task,
                        // WhenTaskCompletesSendEventInvoked awaits it, so the completion event can
                        // never reach the other side before the return that introduces the task's
                        // id.
                        var returnValueSent = new TaskCompletionSource<object?>();                        
                        // The same layout is used for success and failure; only the message type
                        // differs, selecting how the other side completes its waiting call.
                        var totalBytesWritten = CreateReturnMessage(finalByteView, methodCallId, retVal, returnValueSent.Task, retValType, returnException != null ? MessageTypes.MethodCallException : MessageTypes.MethodCallReturn);
                        DebugLog($"Returning value for call {methodCallId}, object {objectid}, method {methodid}... {returnException?.Message ?? String.Empty}");
                        MessageTransport.PutMessage(finalByteView.Slice(0, totalBytesWritten));
                        DebugLog($"...returned value for call {methodCallId}, object {objectid}, method {methodid}");

                        returnValueSent.SetResult(null);
                    }
                    catch(Exception ex)
                    {
                        // Reached when building or sending the reply fails, for example a value
                        // that does not serialize; the caller still gets an exception reply so it
                        // does not wait for a return.
                        DebugLog($"Exception handling MethodCall for call {methodCallId}, object {objectid}, method {methodid}. Exception {ex}");
                        using var errorMemoryOwner = MemoryPool<byte>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES);
                        var errorByteView = errorMemoryOwner.Memory.Span;
                        var errorBytesWritten = CreateReturnMessage(errorByteView, methodCallId, $"Exception returning value. Message: {ex.Message}", Task.CompletedTask, typeof(string), MessageTypes.MethodCallException);
                        MessageTransport.PutMessage(errorByteView.Slice(0, errorBytesWritten));
                        // Rethrown into the fire-and-forget task, which nothing awaits.
                        throw;
                    }
                });
#pragma warning restore CS4014

                return true;
            }
            else if (readIntView[0] == (int)MessageTypes.RemoteEvent)
            {
                // remote event call in a form like delegate.Invoke(...)

                DebugLog("RemoteEvent");
                // RemoteEvent header is four ints: type, event call id, the target's object id in
                // this side's remote map, and the event id; arguments start at byte 16.
                var remoteeventcallid = readIntView[1];

                var remoteobjectid = readIntView[2];
                var eventid = readIntView[3];

                var messageBytes = readByteView.Slice(4 * 4).ToArray();
                DebugLog("Before handling RemoveEvent");

#pragma warning disable CS4014
                Task.Run(() =>
                {
                    try
                    { 
                        DebugLog("Handling RemoteEvent");

                        object? resolvedRemoteObject = null;
                        // The indexer throws if the id was never registered; a collected proxy
                        // gives a null Target and is simply skipped below.
                        var remoteObjectIdToken = _idToRemoteObjects[remoteobjectid];
                        if (remoteObjectIdToken.Target != null)
                        {
                            resolvedRemoteObject = remoteObjectIdToken.Target;
                        }

                        // Only task completion is handled here: the target must be a live
                        // RemoteTask<T>, and the single argument is its result.
                        if (eventid == TASK_COMPLETE_EVENT_ID
                            && resolvedRemoteObject != null
                            && resolvedRemoteObject.GetType().IsGenericType
                            && resolvedRemoteObject.GetType().GetGenericTypeDefinition() == typeof(RemoteTask<>))
                        {
                            var resultType = resolvedRemoteObject.GetType().GetGenericArguments()[0];
                            // Decoding with T makes structs, arrays and references come back as T
                            // rather than as the generic object forms.
                            ReadValue(messageBytes, out var resolvedEventArg, resultType);
                            // Reflection is used because T is known only at run time; TrySetResult
                            // may be non-public, hence both binding flags.
                            resolvedRemoteObject.GetType().GetMethod("TrySetResult", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { resultType }, null).Invoke(resolvedRemoteObject, new object[] { resolvedEventArg });
                        }

                        using var messageMemoryOwner = MemoryPool<byte>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES);
                        var finalByteView = messageMemoryOwner.Memory.Span;
                        var returnValueSent = new TaskCompletionSource<object?>();
                        // Every event is acknowledged with a null RemoteEventReturn, which
                        // unblocks the NotifyEventInvoked waiting on the other side.
                        var totalBytesWritten = CreateReturnMessage(finalByteView, remoteeventcallid, null, returnValueSent.Task, typeof(object), MessageTypes.RemoteEventReturn);

                        MessageTransport.PutMessage(finalByteView.Slice(0, totalBytesWritten));

                        returnValueSent.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        DebugLog($"Exception handling RemoteEvent. Exception: {ex}");
                        throw;
                    }
                });
#pragma warning restore CS4014

                return true;
            }
            else if (readIntView[0] == (int)MessageTypes.RemoteReferenceDropped)
            {
                var droppedEventId = readIntView[1];
                // The id of an object this side once exported; the other side holds no proxy for
                // it any more.
                var droppedReferenceId = readIntView[2];

                DebugLog($"Dropping reference to object id {droppedReferenceId} via event id {droppedEventId}");

                // Dropping a remote reference just means we need to delete that remote object reference from our local object map.
                if (_idToLocalObjects.TryGetValue(droppedReferenceId, out var objToRemove))
                {
                    // Both directions of the registry are cleared so a later WriteValue of the
                    // same object issues a fresh id.
                    _idToLocalObjects.TryRemove(droppedReferenceId, out _);
                    _localObjectsToId.TryRemove(objToRemove, out _);
                }

                return true;
            }
            else if (readIntView[0] == (int)MessageTypes.MethodCallReturn)
            {
                // Reply payloads start at byte 8, after the type and call id.
                var returnValueId = readIntView[1];

                DebugLog($"MethodCallReturn - id {returnValueId}");

                Type? resultType = null;
                // An id not found here, for example one that already timed out, leaves the tuple
                // at default: a null type and a null completion source.
                if (_methodCallIdToReturnValueCompletion.TryGetValue(returnValueId, out var expectedType))
                {
                    resultType = expectedType.Item1;
                    if (resultType != null)
                    {
                        DebugLog($"Got expected call return type as '{resultType}'");
                    }
                }
                else
                {
                    DebugLog($"Could not resolve id {returnValueId} to a method call info");
                }

                // Decoding with the caller's expected return type lets structs and interface
                // proxies come back typed; with a null type, struct results cannot be decoded by
                // field.
                ReadValue(readByteView.Slice(2 * 4), out var retVal, resultType);

                // Completes the source the blocked CallRemoteMethod is waiting on; TrySetResult
                // ignores a second completion.
                expectedType.Item2?.TrySetResult(retVal);

                DebugLog("Set return value on waiting task");
                return true;
            }
            else if (readIntView[0] == (int)MessageTypes.MethodCallException)
            {
                var returnValueId = readIntView[1];

                DebugLog($"MethodCallException - id {returnValueId}");

                // A missing id again leaves a null completion source, so the exception is dropped.
                _methodCallIdToReturnValueCompletion.TryGetValue(returnValueId, out var expectedType);

                // read value as a string which is the exception message.
                ReadValue(readByteView.Slice(2 * 4), out var retVal, typeof(string));

                // The waiting caller rethrows this from GetResult, so remote failures surface as
                // RemoteCallException carrying the message and stack text.
                expectedType.Item2?.TrySetException(new RemoteCallException(retVal?.ToString() ?? String.Empty));

                DebugLog("Set exception on waiting task. Message: " + retVal?.ToString());
                return true;
            }
            else if (readIntView[0] == (int)MessageTypes.RemoteEventReturn)
            {
                var eventCallId = readIntView[1];

                DebugLog($"RemoteEventReturn - id {eventCallId}");

                // Acknowledgement of an event this side sent; the value is always read as a plain
                // object.
                _eventCallIdToReturnValueCompletion.TryGetValue(eventCallId, out var returnValueTcs);

                ReadValue(readByteView.Slice(2 * 4), out var retVal, typeof(object));

                returnValueTcs?.TrySetResult(retVal);
                return true;
            }

            // Unknown message types end the loop, because Run treats false like a closed
            // connection.
            return false;
        }

        /// <summary>
        /// The lock covers both lookup and creation, so each type gets exactly one caller even when
        /// several calls for a new type arrive at once.
        /// </summary>
        private IObjectMethodCaller ResolveObjectMethodCaller(Type t)
        {
            lock (_typeToObjectMethodCallerLock)
            {
                if (!_typeToObjectMethodCaller.TryGetValue(t, out var methodCaller))
                {
                    methodCaller = this.ResolveObjectMethodCallerFunc?.Invoke(t) ?? new ObjectMethodCaller(t, this, GetInterfaceTypesFromValueType(t), DebugLog);

                    _typeToObjectMethodCaller[t] = methodCaller;
                }
                return methodCaller;
            }
        }

        /// <summary>
        /// Layout is a UInt16 type tag, an int length in chars, then UTF-16 chars. For "abc" that
        /// is 2 + 4 + 6 = 12 bytes, which is the count returned.
        /// </summary>
        private static int WriteString(Span<byte> destination, string str)
        {
            var byteView = destination;
            var typeCodeView = MemoryMarshal.Cast<byte, UInt16>(byteView);
            typeCodeView[0] = (UInt16)MessageValueTypeCodes.StringCode;
            var sizeView = MemoryMarshal.Cast<byte, int>(byteView.Slice(2));
            sizeView[0] = str.Length;
            var dataView = MemoryMarshal.Cast<byte, char>(byteView.Slice(2 + 4));
            str.AsSpan().CopyTo(dataView);

            return 2 + 4 + (str.Length * 2);
        }

        /// <summary>
        /// Encodes one value at the start of destination and returns the bytes written. The branch
        /// order matters: scalars, strings and arrays are copied; structs are written field by
        /// field; proxies and call helpers go back as the other side's own ids. Everything else is
        /// registered locally and sent as a reference. incomingValueType is the declared type and
        /// chooses array element types and the reference form.
        /// </summary>
        private int WriteValue(Span<byte> destination, object value,  Task valueSent, Type incomingValueType, bool bReuseObjectReferences = false)
        {
            // Scalars are a UInt16 tag plus the raw value, so an int takes 2 + 4 = 6 bytes.
            if (value is int integerValue)
            {
                WriteScalarValue<int>(destination, (UInt16)MessageValueTypeCodes.INT32Code, integerValue);
                return 2 + 4;
            }
            else if (value is Int64 longValue)
            {
                WriteScalarValue<Int64>(destination, (UInt16)MessageValueTypeCodes.INT64Code, longValue);
                return 2 + 8;
            }
            else if (value is byte byteValue)
            {
                WriteScalarValue<byte>(destination, (UInt16)MessageValueTypeCodes.ByteCode, byteValue);
                return 2 + 1;
            }
            else if (value is char charValue)
            {
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.CharCode, charValue);
                return 2 + 2;
            }
            else if (value is double doubleValue)
            {
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.DoubleCode, doubleValue);
                return 2 + 8;
            }
            else if (value is float floatValue)
            {
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.FloatCode, floatValue);
                return 2 + 4;
            }
            else if (value is bool boolValue)
            {
                // Bools travel as one byte, 1 or 0; the reader treats any non-zero byte as true.
                WriteScalarValue<byte>(destination, (UInt16)MessageValueTypeCodes.BoolCode, (boolValue ? (byte)1 : (byte)0));
                return 2 + 1;
            }
            else if (value is DateTime dateTimeValue)
            {
                // Only Ticks are sent, so the Kind is lost and the reader rebuilds the value as
                // Unspecified.
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.DateTimeCode, dateTimeValue.Ticks);
                return 2 + 8;
            }
            else if (value is string strValue)
            {
                return WriteString(destination, strValue);
            }
            else if (value is Array arrayValue)
            {
                // Element type comes from the declared type, so an array declared as object is
                // encoded with object elements even if its runtime elements are narrower.
                var arrayElementType = incomingValueType.GetElementType() ?? typeof(object);
                var arrayLen = arrayValue.Length;
                if (arrayLen > MAX_ARRAY_LENGTH)
                {                    
                    throw new InvalidOperationException($"Cannot send arrays larger than {MAX_ARRAY_LENGTH} elements. Array length: {arrayLen}.");
                }
                // Header is a StartEnumerable tag and the length; an int[3] then takes 6 + 3 × 6 =
                // 24 bytes.
                WriteScalarValue<int>(destination, (UInt16)MessageValueTypeCodes.StartEnumerable, arrayLen);
                destination = destination.Slice(2 + 4);
                int totalArrayBytes = 0;
                for (var idx = 0; idx < arrayLen; ++idx)
                {
                    var numItemBytes = WriteValue(destination, arrayValue.GetValue(idx), valueSent, arrayElementType);
                    destination = destination.Slice(numItemBytes);
                    totalArrayBytes += numItemBytes;
                }
                return 2 + 4 + totalArrayBytes;
            }
            else if (value != null && value.GetType() is var t && t.IsValueType && !t.IsPrimitive && !(value is System.Collections.IEnumerator))
            {
                // value class, serialize it based on its fields
                var fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name);
                var numClassBytes = 0;
                foreach( var field in fields)
                { 
                    var numFieldBytes = WriteValue(destination, field.GetValue(value), valueSent, field.FieldType);
                    destination = destination.Slice(numFieldBytes);
                    numClassBytes += numFieldBytes;
                }
                // Just the sum of the field sizes, with no header bytes.
                return numClassBytes;
            }
            else if (value is RemoteObjectProxy remoteObjectProxy)
            {
                // This is actually a remote reference. We are passing ourselves back to them.
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.LocalObjectCode, remoteObjectProxy.ObjectId);
                return 2 + 4;
            }
            else if (value is RemoteObjectProxyForObjectType remoteObjectProxyForObjectType)
            {
                // This is actually a remote reference. We are passing ourselves back to them - for object type so the remote side just has access to the object id.
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.LocalObjectCode, remoteObjectProxyForObjectType.ObjectId);
                return 2 + 4;
            }
            else if (value is Delegate callerDelegate && RemoteDelegateProxy.GetCallHelperFrom(callerDelegate) is var callHelper && callHelper != null)
            {
                // This is actually a remote reference to a delegate on the remote side that has been stripped to its call helper. We are passing ourselves back to them.
                WriteScalarValue(destination, (UInt16)MessageValueTypeCodes.LocalObjectCode, callHelper.ObjectId);
                return 2 + 4;
            }
            else if (value == null)
            {
                // Null is tag 1 followed by an Int64 zero, 10 bytes; a reader sees object id 0 and
                // returns null.
                WriteScalarValue<Int64>(destination, 1, 0);
                return 2 + 8;
            }
            else
            {
                // Unless reuse is asked for, each send of a non-delegate object registers it again
                // under a new id; delegates always reuse an existing id when one is found.
                var doAlwaysSendObjectReference = !bReuseObjectReferences && !(value is Delegate);
                if (doAlwaysSendObjectReference || !_localObjectsToId.TryGetValue(value, out var objectid))
                {
                    objectid = NextLocalObjectId();
                    _idToLocalObjects[objectid] = value;
                    _localObjectsToId[value] = objectid;
                    // A Task gets an id and a completion watcher so the other side's RemoteTask is
                    // completed later by an event.
                    if (value is Task valueAsTask)
                    {
                        _ = WhenTaskCompletesSendEventInvoked(valueAsTask, value, objectid, valueSent);
                    }
                    DebugLog($"Generated new id {objectid} for object");
                }
                else
                {
                    DebugLog($"Resolved object value to id {objectid}");
                }

                // The long form, which lists interface names, is used when the declared type is
                // object, or is an interface while the object exposes more than one allowed
                // interface. The receiver can then build a proxy for all of them.
                if (incomingValueType == typeof(object) || (incomingValueType.IsInterface && GetInterfaceTypesFromValueType(value.GetType()) is var interfaceTypes && interfaceTypes != null && interfaceTypes.Length > 1))
                {
                    var startObjectReferenceView = MemoryMarshal.Cast<byte, ushort>(destination);
                    startObjectReferenceView[0] = 1;

                    var resolvedInterfaceTypes = GetInterfaceTypesFromValueType(value.GetType());
                    if (resolvedInterfaceTypes.Length == 0)
                    {
                        // An object with no allowed interfaces is listed as System.Object; the
                        // receiver does not resolve that name to an interface and falls back to an
                        // object-typed reference.
                        resolvedInterfaceTypes = new Type[] { typeof(object) };
                    }
                    // Layout is tag, UInt16 interface count, one tagged string per name, then the
                    // int id. Two names of 10 and 12 chars give 4 + 26 + 30 + 4 = 64 bytes.
                    startObjectReferenceView[1] = (ushort)resolvedInterfaceTypes.Length;

                    var interfaceTypeNameWrittenBytes = 0;
                    foreach (var ifcType in resolvedInterfaceTypes)
                    {
                        var ifcTypeStr = ifcType?.FullName ?? "Object";
                        var numWrittenForTypeName = WriteString(destination.Slice(2 + 2 + interfaceTypeNameWrittenBytes), ifcTypeStr);
                        interfaceTypeNameWrittenBytes += numWrittenForTypeName;
                    }

                    var idView = MemoryMarshal.Cast<byte, int>(destination.Slice((2 + 2) + interfaceTypeNameWrittenBytes));
                    idView[0] = objectid;
                    return (2 + 2) + interfaceTypeNameWrittenBytes + 4;
                }
                else
                {
                    // The short form puts the id in the upper 32 bits of an Int64, so on a
                    // little-endian host the UInt16 right after the tag is zero, which the reader
                    // takes as no interface list.
                    WriteScalarValue<Int64>(destination, 1, ((Int64)objectid) << 32);
                    return 2 + 8;
                }
            }
        }

        /// <summary>
        /// Returns the runtime type's interfaces that may be exposed to the other side, caching the
        /// filtered array per type. It is used both to advertise interfaces when writing references
        /// and to hand interface lists to method callers.
        /// </summary>
        private Type[] GetInterfaceTypesFromValueType(Type valueType)
        {
            // A type passes if it is object, void, string, an enum or a primitive, comes from a
            // listed assembly, or is an always-allowed interface. A generic one passes if its
            // definition is always-allowed and every argument passes recursively.
            bool IsValidInterfaceType(Type t)
            {
                if (t == typeof(object) || t == typeof(void) || t == typeof(string))
                    return true;
                if (t.IsEnum)
                    return true;
                if (t.IsPrimitive)
                    return true;
                if (ValidInterfaceAssemblies.Contains(t.Assembly))
                    return true;
                foreach (var alwaysAllowedInterface in AlwaysAllowedInterfaces)
                {
                    if (t == alwaysAllowedInterface)
                        return true;
                }
                // Example: IList<int> passes since int is primitive, while IList<SomeClass> from
                // an unlisted assembly fails on the argument check.
                if (t.IsGenericType && t.GetGenericTypeDefinition() is var genericDefinition && genericDefinition != null)
                {
                    foreach (var alwaysAllowedInterface in AlwaysAllowedGenericInterfaces)
                    {
                        if (genericDefinition == alwaysAllowedInterface)
                        {
                            foreach (var innerType in t.GetGenericArguments())
                            {
                                if (!IsValidInterfaceType(innerType))
                                    return false;
                            }

                            return true;
                        }
                    }
                }

                return false;
            }

            // The lock keeps the check-then-add on the plain Dictionary consistent across threads.
            lock (_valueToToInterfaceTypesLock)
            {
                if (!_valueToToInterfaceTypes.TryGetValue(valueType, out var resolvedInterfaceTypes))
                {
                    resolvedInterfaceTypes = valueType.GetInterfaces().Where(IsValidInterfaceType).ToArray();
                    this._valueToToInterfaceTypes[valueType] = resolvedInterfaceTypes;
                }
                return resolvedInterfaceTypes;
            }
        }

        /// <summary>
        /// Sends TASK_COMPLETE_EVENT_ID for the task's id once the task finishes, so the other
        /// side's RemoteTask&lt;T&gt; can complete. It first waits for valueSent, so the reference
        /// carrying this id has gone out before the event that refers to it.
        /// </summary>
        private async Task WhenTaskCompletesSendEventInvoked(Task valueAsTask, object value, int objectid, Task valueSent)
        {
            await valueSent;
            await valueAsTask;

            // The Result property is looked up on the runtime type; a Task<T> supplies its value,
            // and awaiting first means reading it does not block.
            var taskValue = value.GetType().GetProperty("Result")!.GetValue(valueAsTask);
            // The runtime's placeholder result for a task with no value is replaced by a null
            // argument, so the other side just sees completion.
            if (taskValue?.GetType()?.Name == "VoidTaskResult")
            {
                NotifyEventInvoked(objectid, TASK_COMPLETE_EVENT_ID, new object[] { null }, new Type[] { typeof(object) });
            }
            else
            {
                NotifyEventInvoked(objectid, TASK_COMPLETE_EVENT_ID, new object[] { taskValue }, new Type[] { taskValue?.GetType() ?? typeof(object) });
            }
        }

        /// <summary>
        /// Reinterprets the first sizeof(T) bytes as T; a buffer shorter than that throws.
        /// </summary>
        public static T ReadScalarValue<T>(ReadOnlySpan<byte> buffer) where T : struct
        {
            return MemoryMarshal.Cast<byte, T>(buffer)[0];
        }

        /// <summary>
        /// Expects the buffer at the int length, past any tag, and returns 4 + 2 × length,
        /// excluding the tag the caller already consumed.
        /// </summary>
        private static int ReadString(ReadOnlySpan<byte> buffer, out string value)
        {
            var stringSize = MemoryMarshal.Cast<byte, Int32>(buffer)[0];
            var stringContents = MemoryMarshal.Cast<byte, char>(buffer.Slice(4));
            value = stringContents.Slice(0, stringSize).ToString();
            return 4 + (stringSize * 2);
        }

        /// <summary>
        /// Maps a set of received interfaces to one type a proxy can implement. An empty set throws
        /// and one interface is returned as is. Two or more produce a generated empty interface
        /// that extends them all, created once per distinct set and shared process-wide.
        /// </summary>
        private static Type GetOrCreateTypeFromInterfaceTypes(Type[] types)
        {
            if (types.Length == 0)
            {
                throw new InvalidOperationException();
            }
            else if (types.Length == 1)
            {
                return types[0];
            }

            // Sorting makes the key independent of order: {IB, IA} and {IA, IB} both give "IA::IB"
            // and reuse one generated type.
            var orderedTypes = string.Join("::", types.Select(t => t.ToString()).OrderBy(s => s));
            lock (_interfacesTypesToTypeMapLock)
            {
                if (!_interfacesTypesToTypeMap.TryGetValue(orderedTypes, out var generatedType))
                {
                    if (_moduleBuilder == null)
                    {
                        var assemblyName = new AssemblyName(Guid.NewGuid().ToString());
                        var ab = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
                        _moduleBuilder = ab.DefineDynamicModule("MainModule");
                    }

                    // A public abstract interface with no members of its own; it inherits every
                    // method of the listed interfaces.
                    var tb = _moduleBuilder.DefineType($"DorvetecIfcType{Interlocked.Increment(ref NEXT_TYPE_ID)}", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract, null, types);
                    generatedType = tb.CreateTypeInfo();
                    _interfacesTypesToTypeMap[orderedTypes] = generatedType;
                }                
                
                return generatedType;
            }
        }

        /// <summary>
        /// Decodes one value and returns the bytes consumed, including its tag. interfaceType is
        /// the declared type the caller expects: it picks struct decoding, array element types and
        /// the proxy type for references. Nested values recurse with the slice advanced by each
        /// returned count.
        /// </summary>
        internal int ReadValue(ReadOnlySpan<byte> buffer, out object value, Type? interfaceType = null)
        {
            value = null;

            // sometimes interfaceType is something strange like a specific subclass of Nullable (Nullable<T>+Value<System.Int32>) and
            //   breaks things. Map things back to the base underlying type so it works out.
            var underlyingType = interfaceType == null ? null : Nullable.GetUnderlyingType(interfaceType);
            // For a nullable target, a zero-id reference (the form WriteValue uses for null) gives
            // null; any other value is decoded as the underlying type.
            if (underlyingType != null)
            {
                var contentView = MemoryMarshal.Cast<byte, UInt16>(buffer);
                if (contentView[0] == (int)MessageValueTypeCodes.StartObjectReference && ReadScalarValue<Int64>(buffer.Slice(2)) == 0)
                {
                    return 2 + 8;
                }
                return ReadValue(buffer, out value, underlyingType);
            }

            var contentTypeView = MemoryMarshal.Cast<byte, UInt16>(buffer);
            var contentType = contentTypeView[0];

            // Struct decoding must mirror WriteValue: no tag, fields in name order. It therefore
            // runs before the tag is read, and a struct passed as a value is always read with its
            // declared type.
            if (interfaceType?.IsValueType == true && !interfaceType.IsPrimitive && interfaceType != typeof(DateTime) && interfaceType != typeof(void) && !interfaceType.GetInterfaces().Contains(typeof(System.Collections.IEnumerator)))
            {
                // value type that we should de-serialize by its fields. We need to provide an empty object instance and then set each field.
                var classValue = Activator.CreateInstance(interfaceType);
                var fields = interfaceType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name);
                var numCountedBytes = 0;
                foreach (var f in fields)
                {
                    var numFieldBytes = ReadValue(buffer, out var fieldValue, f.FieldType);
                    f.SetValue(classValue, fieldValue);
                    numCountedBytes += numFieldBytes;
                    buffer = buffer.Slice(numFieldBytes);
                }
                value = classValue;
                return numCountedBytes;
            }

            // From here every case reads its payload past the two-byte tag, and each count it
            // returns includes those two bytes.
            buffer = buffer.Slice(2);

            switch (contentType)
            {
                case (UInt16)MessageValueTypeCodes.INT32Code:
                    value = ReadScalarValue<int>(buffer);
                    return 2 + 4;
                case (UInt16)MessageValueTypeCodes.INT64Code:
                    value = ReadScalarValue<long>(buffer);
                    return 2 + 8;
                case (UInt16)MessageValueTypeCodes.ByteCode:
                    value = ReadScalarValue<byte>(buffer);
                    return 2 + 1;
                case (UInt16)MessageValueTypeCodes.CharCode:
                    value = ReadScalarValue<char>(buffer);
                    return 2 + 2;
                case (UInt16)MessageValueTypeCodes.DoubleCode:
                    value = ReadScalarValue<double>(buffer);
                    return 2 + 8;
                case (UInt16)MessageValueTypeCodes.FloatCode:
                    value = ReadScalarValue<float>(buffer);
                    return 2 + 4;
                case (UInt16)MessageValueTypeCodes.BoolCode:
                    value = ReadScalarValue<byte>(buffer) > 0;
                    return 2 + 1;
                case (UInt16)MessageValueTypeCodes.DateTimeCode:
                    value = new DateTime(ReadScalarValue<long>(buffer), DateTimeKind.Unspecified);
                    return 2 + 8;
                case (UInt16)MessageValueTypeCodes.StringCode:
                    var len = ReadString(buffer, out var str);
                    value = str;
                    return (2 + len);
                case (UInt16)MessageValueTypeCodes.StartEnumerable:
                    {
                        var arrayLen = ReadScalarValue<int>(buffer);
                        // Negative or oversized lengths are rejected before allocating, matching
                        // the limit the writer enforces.
                        if (arrayLen < 0 || arrayLen > MAX_ARRAY_LENGTH)
                        {
                            throw new InvalidOperationException($"Cannot receive arrays with length outside 0..{MAX_ARRAY_LENGTH} elements. Array length: {arrayLen}.");
                        }
                        buffer = buffer.Slice(4);
                        // Without a declared array type the elements land in an object[]; element
                        // decoding uses the same element type so structs and references come back
                        // typed.
                        var arrayElementType = interfaceType?.GetElementType() ?? typeof(object);
                        var resolvedArray = Array.CreateInstance(arrayElementType!, arrayLen);
                        value = resolvedArray;
                        var numTypedBytes = 2 + 4;
                        for (var i = 0; i < arrayLen; ++i)
                        {
                            var numBytes = ReadValue(buffer, out var arrayValue, arrayElementType);
                            buffer = buffer.Slice(numBytes);
                            numTypedBytes += numBytes;
                            resolvedArray.SetValue(arrayValue, i);
                        }
                        return numTypedBytes;
                    }
                // Tag LocalObjectCode carries one of this side's own ids coming back; an unknown
                // or dropped id yields null rather than an error.
                case (UInt16)MessageValueTypeCodes.LocalObjectCode:
                    {
                        // This indicates that we are referencing an object on the other side, and we are being passed back a reference. We need to return the original value, and pretend we are answerable to it.
                        var objectId = ReadScalarValue<int>(buffer);
                        if (objectId == 0)
                        {
                            value = null;
                        }
                        else if (_idToLocalObjects.TryGetValue(objectId, out var localValue))
                        {
                            value = localValue;
                        }
                        else
                        {
                            value = null;
                        }
                        return 2 + 4;
                    }
                case (UInt16)MessageValueTypeCodes.StartObjectReference:
                    {
                        // The first UInt16 after the tag is the interface count; zero selects the
                        // short form that WriteValue produces for a single declared type.
                        var idView = MemoryMarshal.Cast<byte, UInt16>(buffer);
                        var interfaceTypeValuesBytesPassed = 0;
                        Type? resolvedValidInterface = null;
                        List<Type> resolvedValidInterfaceTypes = new List<Type>();
                        if (idView[0] != 0)
                        {
                            var numInterfaces = idView[0];
                            for (var i = 0; i < numInterfaces; ++i)
                            {
                                // Each name was written with its own tag, so the extra 2 skips
                                // that tag; adding it back to ReadString's count gives the name's
                                // full size.
                                var interfaceNameLength = ReadString(buffer.Slice(2 + interfaceTypeValuesBytesPassed + 2), out var interfaceName);
                                interfaceNameLength += 2;
                                interfaceTypeValuesBytesPassed += interfaceNameLength;

                                resolvedValidInterface = null;
                                // Names resolve only against listed assemblies and then the
                                // always-allowed ones, and only to interfaces. Unknown names are
                                // skipped, so a peer cannot make this side load arbitrary types.
                                foreach (var validAssembly in ValidInterfaceAssemblies)
                                {
                                    resolvedValidInterface = validAssembly.GetType(interfaceName);
                                    if (resolvedValidInterface?.IsInterface == false)
                                    {
                                        resolvedValidInterface = null;
                                    }
                                    if (resolvedValidInterface != null)
                                    {
                                        break;
                                    }
                                }
                                if (resolvedValidInterface == null)
                                {
                                    foreach (var allowedAssembly in AlwaysAllowedInterfacesAssemblies)
                                    {
                                        resolvedValidInterface = allowedAssembly.GetType(interfaceName);
                                        if (resolvedValidInterface?.IsInterface == false)
                                        {
                                            resolvedValidInterface = null;
                                        }
                                        if (resolvedValidInterface != null)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (resolvedValidInterface != null)
                                {
                                    resolvedValidInterfaceTypes.Add(resolvedValidInterface);
                                }
                            }

                            // The id follows the count and all names; with no names resolved the
                            // reference falls back to object.
                            var objectId = ReadScalarValue<int>(buffer.Slice(2 + interfaceTypeValuesBytesPassed));
                            interfaceType = typeof(object);
                            if (resolvedValidInterfaceTypes.Count > 0)
                            {
                                interfaceType = GetOrCreateTypeFromInterfaceTypes(resolvedValidInterfaceTypes.ToArray());
                            }
                            value = ResolveObjectReferenceFromInterfaceTypes(objectId, interfaceType, resolvedValidInterfaceTypes);
                            return 2 + 2 + interfaceTypeValuesBytesPassed + 4;
                        }
                        else
                        {
                            // Short form: the id sits in the upper half of the Int64, and the
                            // caller's declared type decides which proxy is built.
                            var objectId = (int)(ReadScalarValue<Int64>(buffer) >> 32);
                            value = ResolveObjectReferenceFromInterfaceTypes(objectId, interfaceType, resolvedValidInterfaceTypes);
                            return 2 + 8;
                        }
                    }
                default:
                    // A tag outside the known set throws instead of guessing its length, since the
                    // rest of the buffer could not be walked.
                    throw new InvalidOperationException($"Cannot resolve type code {contentType}");
            }
        }

        private object? ResolveObjectReferenceFromInterfaceTypes(int objectId, Type? interfaceType, List<Type> resolvedValidInterfaceTypes)
        {
            if (objectId == 0)
            {
                return null;
            }
            else
            {
                object? resolvedObject = null;
                if (!_idToRemoteObjects.TryGetValue(objectId, out var existingValue) || existingValue.Target == null)
                {
                    if (this.CreateRemoteObjectProxy != null)
                    {
                        // A custom factory is tried first; returning null falls through to the
                        // built-in choices.
                        resolvedObject = this.CreateRemoteObjectProxy(interfaceType ?? typeof(object), this, objectId);
                    }
                    if (resolvedObject == null)
                    {
                        // Fallback order: delegate proxy for delegate types, RemoteTask<object?>
                        // for plain Task, RemoteTask<T> for generic task types, an id-only wrapper
                        // for object, and otherwise a generated interface proxy.
                        if (interfaceType != null && typeof(Delegate).IsAssignableFrom(interfaceType))
                        {
                            resolvedObject = RemoteDelegateProxy.CreateDelegate(interfaceType, this, objectId);
                        }
                        else if (interfaceType != null && interfaceType == typeof(Task))
                        {
                            resolvedObject = new RemoteTask<object?>(this, objectId);
                        }
                        else if (interfaceType != null && interfaceType.IsGenericType && (interfaceType.GetGenericTypeDefinition() is var genericGetDef && genericGetDef != null && genericGetDef.IsAssignableFrom(typeof(Task<>))))
                        {
                            resolvedObject = Activator.CreateInstance(typeof(RemoteTask<>).MakeGenericType(interfaceType.GetGenericArguments()), this, objectId);
                        }
                        else if (interfaceType == typeof(object))
                        {
                            resolvedObject = new RemoteObjectProxyForObjectType(objectId, this);
                        }
                        else
                        {
                            // The proxy is given its id, this listener and the logger, so calls on
                            // it can be routed back through CallRemoteMethod.
                            var proxy = (RemoteObjectProxy)RemoteObjectProxy.Create(interfaceType ?? typeof(object))!;
                            proxy.ObjectId = objectId;
                            proxy.Listener = this;
                            proxy.DebugLog = DebugLog;
                            if (resolvedValidInterfaceTypes.Count > 0)
                            {
                                // The proxy keeps every resolved interface; when none came with
                                // the reference, the declared type alone is used.
                                proxy.ValidInterfaceTypes = resolvedValidInterfaceTypes.ToArray();
                            }
                            else
                            {
                                proxy.ValidInterfaceTypes = new Type[] { interfaceType ?? typeof(object) };
                            }

                            resolvedObject = proxy;
                        }
                    }

                    // Stored weakly; if the proxy is collected, the next reference with this id
                    // creates a new one.
                    _idToRemoteObjects[objectId] = new WeakReference(resolvedObject);
                }
                else
                {
                    resolvedObject = existingValue.Target;
                }

                return resolvedObject;
            }
        }

        /// <summary>
        /// Interlocked makes ids unique across the concurrent handler tasks.
        /// </summary>
        private int NextLocalObjectId()
        {
            return Interlocked.Increment(ref _localObjectId);
        }

        public int NextMethodCallId()
        {
            return Interlocked.Increment(ref _methodCallId);
        }

        /// <summary>
        /// Counts for diagnostics; the remote count includes entries whose proxies were already
        /// collected.
        /// </summary>
        public int NumberLocalObjects => _idToLocalObjects.Count;
        public int NumberRemoteObjects => _idToRemoteObjects.Count;

        /// <summary>
        /// A reply is two ints, type and the call id it answers, followed by one encoded value; the
        /// returned count includes that 8-byte header.
        /// </summary>
        private int CreateReturnMessage(Span<byte> buffer, int methodCallId, object? retVal, Task valueSent, Type retValType, MessageTypes returnMessageType = MessageTypes.MethodCallReturn)
        {
            var intViewReturn = MemoryMarshal.Cast<byte, int>(buffer);
            intViewReturn[0] = (int)returnMessageType;
            intViewReturn[1] = methodCallId;

            var bytesWrittenReturn = 2 * 4 + WriteValue(buffer.Slice(2 * 4), retVal, valueSent, retValType);
            return bytesWrittenReturn;
        }

        /// <summary>
        /// The root request goes to object id 0 with GET_ROOT_OBJECT_METHOD_ID in the method slot.
        /// The result is decoded against T, so a short-form reference to the root becomes a proxy
        /// for T.
        /// </summary>
        public T? GetRemoteRootObject<T>()
        {
            var retVal = CallRemoteMethod(0, new MethodReference(GET_ROOT_OBJECT_METHOD_ID, 0, GET_ROOT_OBJECT_METHOD_ID), null, typeof(T), null);
            return (T?)retVal;
        }

        /// <summary>
        /// Builds a MethodCall message: six header ints, then each argument encoded against its
        /// declared type, and sends it through the overload below. argTypes must be at least as
        /// long as args, or indexing throws.
        /// </summary>
        public object? CallRemoteMethod(int objectId, MethodReference methodId, object[]? args, Type expectedReturnType, Type[]? argTypes, bool bReuseObjectReferences = false)
        {
            int methodCallId = NextMethodCallId();
            // Renting ints rather than bytes keeps the header writes aligned; a quarter of the
            // byte limit in ints is the same 1 MB.
            using var messageMemoryOwner = MemoryPool<int>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES / 4);
            var intView = messageMemoryOwner.Memory.Span;
            intView[0] = (int)MessageTypes.MethodCall;
            intView[1] = methodCallId;
            intView[2] = objectId;
            intView[3] = methodId.InterfaceIndex;
            intView[4] = methodId.InterfaceTypeNameHash;
            intView[5] = methodId.MethodMetadataToken;
            int intViewLength = 3 * 4 + 3 * 4;
            var stage1ByteView = MemoryMarshal.Cast<int, byte>(messageMemoryOwner.Memory.Span);
            var stage2ByteView = stage1ByteView.Slice(intViewLength);

            // Completed after sending, so any Task passed as an argument reports completion only
            // after this call message is out.
            var messageSentTCS = new TaskCompletionSource<object?>();
            if (args != null && argTypes != null)
            {
                var argIndex = 0;
                foreach (var arg in args)
                {
                    var numWrit = WriteValue(stage2ByteView, arg, messageSentTCS.Task, argTypes[argIndex], bReuseObjectReferences);
                    stage2ByteView = stage2ByteView.Slice(numWrit);
                    intViewLength += numWrit;
                    ++argIndex;
                }
            }

            DebugLog($"CallRemoteMethod - id {methodCallId}");

            return CallRemoteMethod(methodCallId, expectedReturnType, stage1ByteView, intViewLength, messageSentTCS);
        }

        /// <summary>
        /// Sends a prepared message and blocks the calling thread until the receive loop posts the
        /// reply, or the timeout or Dispose intervenes. It returns the decoded return value or
        /// rethrows the remote exception as RemoteCallException.
        /// </summary>
        public object? CallRemoteMethod(int methodCallId, Type expectedReturnType, ReadOnlySpan<byte> totalByteView, int totalBytesWritten, TaskCompletionSource<object?> messageSentTCS)
        {
            TaskCompletionSource<object> returnValueTcs = new TaskCompletionSource<object>();
            // Registered before sending because the reply can arrive on the loop thread before
            // PutMessage returns; registering later would lose it.
            _methodCallIdToReturnValueCompletion[methodCallId] = (expectedReturnType, returnValueTcs);
            MessageTransport.PutMessage(totalByteView.Slice(0, totalBytesWritten));
            messageSentTCS.SetResult(null);

            // Cancelling _cts ends the delay early as well; WhenAny then returns it and the caller
            // gets a TimeoutException.
            var delayTask = Task.Delay(RemoteCallTimeout, _cts.Token);
            if (Task.WhenAny(returnValueTcs.Task, delayTask).GetAwaiter().GetResult() == delayTask)
            {
                _methodCallIdToReturnValueCompletion.TryRemove(methodCallId, out _);
                throw new TimeoutException($"Timed out waiting for remote method call {methodCallId} to complete.");
            }

            var result = returnValueTcs.Task.GetAwaiter().GetResult();

            _methodCallIdToReturnValueCompletion.TryRemove(methodCallId, out _);
            DebugLog($"Removing method call id '{methodCallId}'");

            return result;
        }

        /// <summary>
        /// Sends a RemoteEvent (four header ints plus encoded arguments) and blocks until the other
        /// side acknowledges with RemoteEventReturn, or the timeout passes. argTypes must be
        /// supplied whenever args is, one per argument.
        /// </summary>
        public void NotifyEventInvoked(int objectid, int eventid, object[]? args, Type[]? argTypes)
        {
            int eventCallId = NextMethodCallId();
            using var messageMemoryOwner = MemoryPool<int>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES / 4);
            var intView = messageMemoryOwner.Memory.Span;
            intView[0] = (int)(MessageTypes.RemoteEvent);
            intView[1] = eventCallId;
            intView[2] = objectid;
            intView[3] = eventid;
            var intViewLength = 4 * 4;
            var byteView = MemoryMarshal.Cast<int, byte>(messageMemoryOwner.Memory.Span);
            var writeIndexView = byteView.Slice(4 * 4);
            TaskCompletionSource<object?> messageSentTCS = new TaskCompletionSource<object?>();
            if (args != null)
            {
                var argindex = 0;
                foreach (var arg in args)
                {
                    var numWrit = WriteValue(writeIndexView, arg, messageSentTCS.Task, argTypes[argindex]);
                    writeIndexView = writeIndexView.Slice(numWrit);
                    intViewLength += numWrit;
                    ++argindex;
                }
            }
            TaskCompletionSource<object> returnValueTcs = new TaskCompletionSource<object>();
            // As with method calls, the pending entry exists before the message is sent so an
            // early acknowledgement is not missed.
            _eventCallIdToReturnValueCompletion[eventCallId] = returnValueTcs;

            MessageTransport.PutMessage(byteView.Slice(0, intViewLength));
            messageSentTCS.SetResult(null);

            var delayTask = Task.Delay(RemoteCallTimeout, _cts.Token);
            if (Task.WhenAny(returnValueTcs.Task, delayTask).GetAwaiter().GetResult() == delayTask)
            {
                _eventCallIdToReturnValueCompletion.TryRemove(eventCallId, out _);
                throw new TimeoutException($"Timed out waiting for remote event call {eventCallId} to complete.");
            }

            returnValueTcs.Task.GetAwaiter().GetResult();

            _eventCallIdToReturnValueCompletion.TryRemove(eventCallId, out _);
        }

        /// <summary>
        /// Forgets the local proxy entry for the id and tells the other side, which then removes
        /// the id from its local registry.
        /// </summary>
        public void NotifyRemoteReferenceDropped(int objectid)
        {
            DebugLog($"Notifying for remote reference drop of object {objectid}");
            // The purpose here is to signal to the other side that we aren't using a reference anymore.
            _idToRemoteObjects.TryRemove(objectid, out _);
            // A fresh id is sent for symmetry with other messages; no reply is expected, so
            // nothing waits on it.
            int eventCallId = NextMethodCallId();
            using var messageMemoryOwner = MemoryPool<int>.Shared.Rent(MAX_MESSAGE_SIZE_BYTES / 4);
            var intView = messageMemoryOwner.Memory.Span;
            intView[0] = (int)(MessageTypes.RemoteReferenceDropped);
            intView[1] = eventCallId;
            intView[2] = objectid;
            var intViewLength = 3 * 4;
            var byteView = MemoryMarshal.Cast<int, byte>(messageMemoryOwner.Memory.Span);
            MessageTransport.PutMessage(byteView.Slice(0, intViewLength));
        }
    }
}
