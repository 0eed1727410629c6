/*
 * Sets a model's data-retention options: who is alerted when a purge fails and how long plans and
 * experiment runs are kept.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditModelDataRetentionSettings : ICommand
    {
        public int ModelId { get; set; }
        public string[] PurgeFailureAlertSubscriptions { get; set; }
        /// <summary>
        /// Both retention spans are nullable, so a request can leave either unset.
        /// </summary>
        public TimeSpan? PlanRetention { get; set; }
        public TimeSpan? ExperimentRunRetention { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edit Model Data Retention Settings";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditModelDataRetentionSettings;
            }
        }
    }
}
