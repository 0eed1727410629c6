namespace BrideLin.Extensions
{
    #region TokenRequest
    /// <summary>
    /// The body of a token request to the portal: the key the user holds and the purpose the
    /// token is asked for (the same fields the report publisher sends).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class TokenRequest<T>
    {
        public TokenRequest(T key, UserAuthPurpose authorizationPurpose)
        {
            Key = key;
            AuthorizationPurpose = authorizationPurpose;
        }

        public T Key { get; set; }

        public UserAuthPurpose AuthorizationPurpose { get; set; }
    }
    #endregion
}
