/*
 * Carries one expression's name together with a free-text purpose string.
 */
namespace BrideLin.DTO
{
    public class ActiveExpressionDTO
    {
        public string Purpose { get; set; }
        public string ExpressionName { get; set; }
    }
}
