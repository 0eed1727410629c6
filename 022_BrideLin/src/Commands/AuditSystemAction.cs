/*
 * Carries one free-text audit message under the AuditSystemAction permission.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class AuditSystemAction : ICommand
    {
 
        /// <summary>
        /// No attribute limits length or content, so any string passes model validation.
        /// </summary>
        public string AuditMessage { get; set; }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AuditSystemAction;
            }
        }

        public string CommandDescription 
        {
            get
            {
                return "Audit System Action";
            }
        }


    }
}
