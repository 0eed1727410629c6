namespace App.ModelHelper
{
/// <summary>
/// An attribute for instructions 
/// </summary>
internal class NamedInstructionAttribute : System.Attribute
{
    /// <summary>
    /// Part of the registry key, so the same name can exist in different namespaces.
    /// </summary>
    private readonly Dorvetec.Containers.Instructions.NamedInstructionNamespace _instructionNamespace;
    /// <summary>
    /// The first name is used to label the generated factory. Every name is registered as an alias
    /// for the same factory.
    /// </summary>
    private readonly string[] _names;
    /// <summary>
    /// Annotation for an instruction that is to be "registered" for use by expression parsing.
    /// </summary>
    /// <param name="instructionNamespace">The namespace to which this instruction belongs.</param>
    /// <param name="names">Any names by which this instruction can be known.</param>
    public NamedInstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace instructionNamespace, params string[] names)
    {
        this._instructionNamespace = instructionNamespace;
        this._names = names;
    }

    /// <summary>
    /// Read only accessor for the namespace of this instruction.
    /// </summary>
    public Dorvetec.Containers.Instructions.NamedInstructionNamespace GetInstructionNamespace()
    {
        return this._instructionNamespace;
    }

    /// <summary>
    /// Read only accessor for the known names of this instruction.
    /// </summary>
    public string[] GetInstructionNames()
    {
        return this._names;
    }
}
}   // namespace App.ModelHelper
