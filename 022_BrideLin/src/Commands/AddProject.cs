/*
 * Carries a model upload as a command: the model file arrives as a stream, flags choose extra
 * setup steps, and CopySettingsFrom pairs each added model name with the id of a model to copy
 * settings from.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text.Json.Serialization;
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class AddProject : ICommand
    {
        /// <summary>
        /// The pattern needs at least one character and rejects &lt; &gt; % ' [ ] and !, so "Plant
        /// A" passes while "Plant&lt;A&gt;" and an empty name fail.
        /// </summary>
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }

        [DoesNotReferenceDomainObject]
        public string FileName { get; set; }

        public PublishPlanResultsOptions PublishPlanOptions { get; set; }

        public Stream Stream { get; set; }

        public bool AddAssociatedDataBindingInputs { get; set; }

        public bool CreateModelValues { get; set; }

        public CopySettingsFromModel[] CopySettingsFrom { get; set; }

        public bool IsEssentials { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddProject;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Model Uploaded";
    }

    public class CopySettingsFromModel
    {
        public string AddedModelName { get; set; }

        public int FromModelId { get; set; }
    }
}
