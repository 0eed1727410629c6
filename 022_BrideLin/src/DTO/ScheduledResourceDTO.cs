using GalteZa;
using BrideLin.Enum;


namespace BrideLin.DTO
{
    /// <summary>
    /// Scheduled Resource DTO
    /// </summary>
    public class ScheduledResourceDTO
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            // Carries only the resource name.
            get;
            set;
        }
    }
}
