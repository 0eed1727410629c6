/*
 * Command that submits a license key. Required rejects a null, empty or whitespace-only key, and
 * Display labels the field "License Key".
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands;
public class ValidateLicenseKey : ICommand
{
    [Display(Name = "License Key")]
    [Required]
    public string LicenseKey { get; set; }
    public string CommandDescription => "Validated license key";

    public PermissionEnum RequiredPermission => PermissionEnum.ValidateLicenseKey;
}
