using System;

namespace AddInLoader;

/// <summary>
/// Tells the handlers of a token's completed event which token completed. bsm and Element are the
/// same token: the run-time steps read it as bsm, the requests that hold a token compare Element.
/// </summary>
internal class ElementEventArgs : EventArgs
{
    public readonly App.Tokens.TokenRunSpace bsm;

    public ElementEventArgs(App.Tokens.TokenRunSpace token)
    {
        bsm = token;
    }

    public App.Tokens.TokenRunSpace Element => bsm;
}
