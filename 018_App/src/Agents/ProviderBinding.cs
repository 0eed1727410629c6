/*
 * Pairs a breakpoint host with a provider. Both are set once in the constructor through private
 * setters and read back only through the public getters.
 */
namespace Agents
{
public class ProviderBinding
{
private IBreakpointHost source;
private App.Providers.ProviderBase provider;

public ProviderBinding(IBreakpointHost source, App.Providers.ProviderBase provider)
{
this.SetSource(source);
this.SetProvider(provider);
}

[System.Runtime.CompilerServices.SpecialName]
public IBreakpointHost GetSource()
{
return source;
}

[System.Runtime.CompilerServices.SpecialName]
private void SetSource(IBreakpointHost v)
{
source = v;
}

[System.Runtime.CompilerServices.SpecialName]
public App.Providers.ProviderBase GetProvider()
{
return provider;
}

[System.Runtime.CompilerServices.SpecialName]
private void SetProvider(App.Providers.ProviderBase v)
{
provider = v;
}
}
}
