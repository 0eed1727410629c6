/*
 * Builds and serves a registry that maps an instruction namespace and name, ignoring case, to a
 * factory for an ExpressionNode. The first lookup scans every ExpressionNode subclass that the
 * type scanner reports and reads the type's NamedInstructionAttribute. It makes one factory per
 * type, from an int constructor or else a parameterless one, and registers it under every name the
 * attribute lists within the attribute's namespace. Create looks up the key, calls the factory
 * with the stack pointer and sets the new node's InfixText to "namespace.name". All later calls
 * share the map built on that first use.
 */
namespace App.ModelHelper
{
#region Instructions
/// <summary>
/// A static utility class for discovering and instantiating instructions.
/// </summary>
internal static class InstructionRegistry
{
    /// <summary>
    /// Stays null until the first call to GetInstructionFactories; it is assigned only after the
    /// local dictionary has been completely filled.
    /// </summary>
    private static System.Collections.Generic.Dictionary<InstructionKey, System.Func<int, ExpressionNode>> _instructionFactories = null;
    private static object _syncRoot = new object();

    /// <summary>
    /// Returns the instructions mapped by "name".
    /// </summary>
    private static System.Collections.Generic.Dictionary<InstructionKey, System.Func<int, ExpressionNode>> GetInstructionFactories()
    {
        if (_instructionFactories == null)
        {
            lock (_syncRoot)
            {
                System.Collections.Generic.Dictionary<InstructionKey, System.Func<int, ExpressionNode>> factories = new System.Collections.Generic.Dictionary<InstructionKey, System.Func<int, ExpressionNode>>();

                // Enumerate all discovered instruction types
                Parsing.TypeScanner.ForEachSubclassOf<ExpressionNode>(type =>
                {
                    if (Parsing.TypeScanner.TraceEnabled)
                    {
                        System.Console.WriteLine("Found instruction type '" + type.Name + "'");
                    }
                    object[] attributes = type.GetCustomAttributes(false);
                    if (attributes != null)
                    {
                        // Only the first NamedInstructionAttribute on a type counts. A subclass
                        // without one gets no entry, so Create can never produce it.
                        NamedInstructionAttribute attribute = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<NamedInstructionAttribute>(attributes));
                        if (attribute != null)
                        {
                            if (Parsing.TypeScanner.TraceEnabled)
                            {
                                System.Console.WriteLine("It has a named instruction attribute");
                            }
                            // Serves only as the label handed to the factory builder: the
                            // namespace text followed by the first listed name. For example,
                            // namespace text "Math" with names {"Max", "Maximum"} gives "MathMax",
                            // and any dots are removed before the label is passed on.
                            string instructionName = attribute.GetInstructionNamespace().ToString() + System.Linq.Enumerable.First(attribute.GetInstructionNames());
                            if (Parsing.TypeScanner.TraceEnabled)
                            {
                                System.Console.WriteLine("Named instruction is: '" + instructionName + "'");
                            }
                            System.Func<int, ExpressionNode> factory = null;
                            // A constructor taking a single int is preferred, and it receives the
                            // int that the caller passes to Create.
                            System.Reflection.ConstructorInfo constructor = type.GetConstructor(new System.Type[] { typeof(int) });
                            if (constructor != null)
                            {
                                System.Func<int, ExpressionNode> create = global::Resources.FactoryBuilder.BuildFactory<int, ExpressionNode>(constructor, instructionName.Replace(".", string.Empty) + "Factory");
                                factory = stackPointer => create(stackPointer);
                            }
                            else
                            {
                                // Without an int constructor the parameterless one is used, and
                                // the factory ignores the int it is given.
                                System.Reflection.ConstructorInfo defaultConstructor = type.GetConstructor(System.Type.EmptyTypes);
                                System.Func<ExpressionNode> create = global::Resources.FactoryBuilder.BuildParameterlessFactory<ExpressionNode>(defaultConstructor, instructionName.Replace(".", string.Empty) + "Factory");
                                factory = stackPointer => create();
                            }
                            // Every listed name maps to the same factory. The indexer assignment
                            // means a later type that registers the same namespace and name
                            // replaces the earlier entry without any error.
                            foreach (string name in attribute.GetInstructionNames())
                            {
                                InstructionKey key = new InstructionKey(attribute.GetInstructionNamespace().ToString(), name);
                                factories[key] = factory;
                                if (Parsing.TypeScanner.TraceEnabled)
                                {
                                    System.Console.WriteLine("Added to infos for name '" + name + "'");
                                }
                            }
                        }
                    }
                });

                // Done 
                _instructionFactories = factories;
            }
        }
        return _instructionFactories;
    }

    /// <summary>
    /// Attempt to create a new instruction instance of the given namespace and name with the given stack pointer.  Returns null if it could not be created.
    /// </summary>
    public static ExpressionNode Create(string namespaceName, string name, int stackPointer)
    {
        // Both parts are lowercased in the key, so ("Math", "MAX") and ("math", "max") find the
        // same factory.
        InstructionKey key = new InstructionKey(namespaceName, name);
        System.Func<int, ExpressionNode> factory = null;
        // An unknown namespace and name pair gives null instead of an exception.
        if (GetInstructionFactories().TryGetValue(key, out factory) && factory != null)
        {
            ExpressionNode instruction = factory(stackPointer);
            // InfixText keeps the caller's own spelling, not the lowercased key.
            instruction.InfixText = string.Format("{0}.{1}", namespaceName, name);
            return instruction;
        }
        return null;
    }

    /// <summary>
    /// Equality compares the lowercased namespace and name separately. The hash is computed once
    /// from their concatenation, so ("ab", "c") and ("a", "bc") share a hash, but Equals still
    /// tells them apart.
    /// </summary>
    private struct InstructionKey : System.IEquatable<InstructionKey>
    {
        public readonly string namespaceName;
        public readonly string name;
        private readonly int _hashCode;
        public InstructionKey(string namespaceName, string name)
        {
            // A null namespaceName or name throws NullReferenceException here, both during
            // registration and in Create.
            this.namespaceName = namespaceName.ToLower();
            this.name = name.ToLower();
            this._hashCode = (this.namespaceName + this.name).GetHashCode();
        }
        public override int GetHashCode() { return this._hashCode; }
        public override bool Equals(object obj) { return Equals((InstructionKey)obj); }
        public bool Equals(InstructionKey other)
        {
            return other.name == this.name && other.namespaceName == this.namespaceName;
        }
    }
}
#endregion
}   // namespace App.ModelHelper
