/*
 * Describes one uploaded project: its id, names, owner, storage name, upload and save details, and
 * the models it contains. The upload and save dates are marked as UTC.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{

    public class ProjectDTO
    {
        public int Id { get; set; }

        [Display(Name = "Project Name")]
        public string Name { get; set; }

        public string OriginalFileName { get; set; }

        public string ActualProjectName { get; set; }

        public string Owner { get; set; }

        [Display(Name = "Uploaded")]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime UploadDateTime { get; set; }

        public string FileStorageName { get; set; }

        /// <summary>
        /// Nullable, so a project with no recorded save carries no date.
        /// </summary>
        [Display(Name = "Saved Date")]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? SavedDate { get; set; }

        [Display(Name = "Saved In Version")]
        public string SavedInVersion { get; set; }

        public ModelDTO[] Models { get; set; }
    }

}
