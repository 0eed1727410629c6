using System.Reflection;

namespace Dorvetec.Containers
{
    /// <summary>AgentInterfaceProcess — processes associated with the Agent interface class.</summary>
    /// <remarks>No file names a member of it; it lists none of its own, so a Agent object offers the
    /// processes of its base classes.</remarks>
    [Obfuscation(Exclude = true)]
    public enum AgentInterfaceProcess
    {
    }
}
