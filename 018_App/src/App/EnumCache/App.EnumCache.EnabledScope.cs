/*
 * Disables a provider for the life of a using block, then restores its earlier Enabled value on
 * Dispose.
 */
namespace App.EnumCache;

internal sealed class EnabledScope : System.IDisposable
{
private App.Providers.ProviderBase provider;
private bool previousEnabled;

public EnabledScope(App.Providers.ProviderBase v)
{
this.provider = v;
this.previousEnabled = this.provider.Enabled;
this.provider.Enabled = false;
}

public void Dispose()
{
this.provider.Enabled = this.previousEnabled;
}
}
