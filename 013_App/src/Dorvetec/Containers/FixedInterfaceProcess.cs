using System.Reflection;

namespace Dorvetec.Containers
{
    /// <summary>FixedInterfaceProcess — processes associated with the Fixed interface class.</summary>
    /// <remarks>No file names a member of it; it lists none of its own, so a Fixed object offers the
    /// processes of its base classes.</remarks>
    [Obfuscation(Exclude = true)]
    public enum FixedInterfaceProcess
    {
    }
}
