/*
 * Carries the editable fields of an existing response; unlike CreateResponse, the name has no
 * character filter and the objective may be omitted.
 */
using System.ComponentModel.DataAnnotations;
using GalteZa;

namespace BrideLin.Commands
{
    public class EditResponse : ICommand
    {
        public int Id { get; set; }


        /// <summary>
        /// Required rejects null or blank names.
        /// </summary>
        [Display(Name = "Response Name")]
        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }

        public string Expression { get; set; }

        /// <summary>
        /// Nullable, whereas CreateResponse uses a plain ResponseObjective.
        /// </summary>
        public ResponseObjective? ObjectiveType { get; set; }

        public string Description { get; set; }

        public bool IsPrimaryResponse { get; set; }

        /// <summary>
        /// Each bound is nullable, so either side can be left unset.
        /// </summary>
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }

        public string CommandDescription 
        {
            get
            {
                return "Edited response";
            }
        }


        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditResponse;
            }
        }

    }
}
