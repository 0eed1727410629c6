using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace BrideLin.DTO
{
    /// <summary>
    /// Returns just the tenant options string.
    /// </summary>
    public class TenantInfoDTO
    {
        /// <summary>
        /// Options parameters for optional features inside of the Dorvetec Repository.
        /// </summary>
        public string Options { get; set; }
    }
}
