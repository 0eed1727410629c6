/*
 * A plain pair of string Name and string Value.
 */
namespace BrideLin.DTO
{
    public class NameValuePairDTO
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
