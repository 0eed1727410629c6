namespace Notifications
{
    /// <summary>
    /// Specifies the action that is occuring to a referenced object of a parent object..
    /// </summary>
    /// <remarks>
    /// See description on <see cref="IModelListener"/>.
    /// </remarks>
    public enum ChangeScope
    {
        /// <summary>
        /// Local is 0 and is the default value.
        /// </summary>
        Local,
        Parent,
        Global
    }
}
