using System;

namespace AddInLoader;

/// <summary>
/// Tells the handlers of a token's completed event which token completed. Token and Element are the
/// same token: the run-time steps read it as Token, the requests that hold a token compare Element.
/// </summary>
internal class ElementEventArgs : EventArgs
{
    public readonly App.Tokens.TokenRunSpace Token;

    public ElementEventArgs(App.Tokens.TokenRunSpace token)
    {
        Token = token;
    }

    public App.Tokens.TokenRunSpace Element => Token;
}
