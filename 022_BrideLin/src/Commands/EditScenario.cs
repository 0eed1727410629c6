/*
 * Carries a scenario's new name, replication count and control values, and declares
 * ControlValuePair, which CreateScenario also uses.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditScenario : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// No Required or pattern attribute, so null passes validation, unlike CreateScenario.
        /// </summary>
        [Display(Name = "Scenario Name")]
        public string Name { get; set; }

        /// <summary>
        /// An unset int is 0, which Range(1, ...) rejects.
        /// </summary>
        [Display(Name = "Replications Required")]
        [Range(1, int.MaxValue, ErrorMessage = "Replications must be greater than zero.")]
        public int ReplicationsRequired { get; set; }

        public ControlValuePair[] ControlValues { get; set; }
        public string CommandDescription 
        {
            get
            {
                return "Edited scenario";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditScenario;
            }
        }
    }

    /// <summary>
    /// One control setting as a string name and a string value.
    /// </summary>
    public class ControlValuePair
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
