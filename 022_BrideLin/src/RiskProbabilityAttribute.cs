/*
 * Marker attribute without members; only its presence on a target matters.
 */
namespace BrideLin
{

    public class RiskProbabilityAttribute : System.Attribute
    {
    }
}
