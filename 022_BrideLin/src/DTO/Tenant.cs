using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    /// <summary>
    /// Per-tenant settings plus counts and a storage limit used for licensing and quotas.
    /// </summary>
    public class Tenant
    {
        /// <summary>
        /// Tenant Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Tenant Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Custom Help Content.
        /// </summary>
        public string HelpContent { get; set; }
        /// <summary>
        /// Tenant Options parameters for optional features inside of DorvetecService Repository.
        /// </summary>
        public string Options { get; set; }
        /// <summary>
        /// Number of Users for this Tenant
        /// </summary>
        public int UserCount { get; set; }
        /// <summary>
        /// Number of Schedulers for this Tenant
        /// </summary>
        public int SchedulerCount { get; set; }
        /// <summary>
        /// Number of Experimenters for this Tenant
        /// </summary>
        public int ExperimenterCount { get; set; }
        /// <summary>
        /// Number of OptQuests for this Tenant
        /// </summary>
        public int OptQuestCount { get; set; }
        /// <summary>
        /// Storage limit in GB
        /// </summary>
        public int StorageLimitInGB { get; set; }
    }
}
