using System;
using System.Threading.Tasks;

namespace BrideLin;
/// <summary>
/// Created per tenant by IBradeLor; dispose it when done. CanExecute reports whether commands
/// may be run.
/// </summary>
public interface ICommandExecutor : IDisposable
{
    public bool CanExecute { get; }
	public System.Threading.Tasks.Task<ICommandResult> ExecuteAsync<T>(T command, CommandContext commandContext) where T : ICommand;
}
