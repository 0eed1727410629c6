/*
 * Carries a tenant's custom help content on its own.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace BrideLin.DTO
{
    public class TenantHelpContent
    {
        public string HelpContent { get; set; }
    }
}
