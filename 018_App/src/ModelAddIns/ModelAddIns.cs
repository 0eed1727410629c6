/*
 * Declares the lookups and messaging used by model add-ins. Model helpers, step definitions and
 * element definitions are each reached through a collection that is read by position or looked up
 * by Guid, and element definitions also by name. Methods are called with their arguments packed as
 * raw bytes, and messages are exchanged as byte spans over a channel that is either connected or
 * waited on.
 */
namespace ModelAddIns {
    public interface IModelHelperCollection {
        int Count { get; }
        GalteZa.Extensions.IModelHelperAddIn this[int index] { get; }
        GalteZa.Extensions.IModelHelperAddIn GetModelHelperFor(System.Guid id);
    }

    internal interface IStepDefinitionCollection {
        int Count { get; }
        GalteZa.Extensions.IStepDefinition this[int index] { get; }
        GalteZa.Extensions.IStepDefinition GetDefinitionFor(System.Guid id);
    }
    internal interface IParameterCounter {
        string IncrementParameterCount();
        int ParameterCount { get; }
        int NumberRequiredParameters { get; }
    }
    internal interface IMethodInvoker {
        /// <summary>
        /// The arguments arrive as a byte span that is read against parameterTypes; the type of the
        /// returned object is passed back through returnType.
        /// </summary>
        object CallMethod(object target, global::Presentation.MethodIdentifier method, System.Type[] parameterTypes, System.ReadOnlySpan<byte> messageArgs, out System.Type returnType);
    }
    internal enum ArgumentKind {
        Default = 0,
        Text = 1,
        Bytes = 2,
        Number = 3,
        Boolean = 4,
        Object = 5,
        Array = 6,
    }
    internal interface IDefinitionCollection {
        int Count { get; }
        global::App.Definitions.ElementDefinitionInfo this[int index] { get; }
        global::App.Definitions.ElementDefinitionInfo GetDefinitionFor(System.Guid id);
        global::App.Definitions.ElementDefinitionInfo GetDefinitionFor(string name);
    }
    /// <summary>
    /// Prefix modes match names by their beginning, and each match kind comes in a case-sensitive
    /// and a case-insensitive form.
    /// </summary>
    public enum SearchMode {
        Exact = 0,
        ExactIgnoreCase = 1,
        Prefix = 2,
        PrefixIgnoreCase = 3,
    }
    internal interface IParameterMessages {
        string TooFewParametersMessage { get; }
    }
    internal interface IMessageChannel {
        /// <summary>
        /// The caller supplies the buffer, and the cancellation token lets a blocking wait for a
        /// message be abandoned.
        /// </summary>
        int GetMessage(System.Span<byte> buffer, System.Threading.CancellationToken cancellationToken);
        void PutMessage(System.ReadOnlySpan<byte> message);
        void Connect();
        void WaitForConnection();
    }
}
