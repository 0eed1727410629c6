/*
 * Holds the token string from a token request response.
 */
namespace BrideLin.Extensions
{
    #region TokenRequestResponse
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class TokenRequestResponse
    {
        public string Token { get; set; }
    }
    #endregion
}
