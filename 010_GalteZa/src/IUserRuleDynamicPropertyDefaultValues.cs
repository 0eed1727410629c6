namespace GalteZa
{
    /// <summary>
    /// Default values for the dynamic properties of a user rule.
    /// </summary>
    public interface IUserRuleDynamicPropertyDefaultValues : IDorvetecCollection<IUserRuleDynamicPropertyDefaultValue>, IMutableDorvetecCollection<IUserRuleDynamicPropertyDefaultValue>
    {
    }
}
