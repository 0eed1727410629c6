/*
 * Carries a scenario id and a new name, gated by EditScenario.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class RenameScenario : ICommand
    {
        public int Id { get; set; }
        /// <summary>
        /// Needs one or more characters, none of &lt; &gt; % ' [ ] !, so "Base Case 2" passes and
        /// "Plan[1]" fails; RegularExpressionAttribute treats null or empty as valid.
        /// </summary>
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }

        public string CommandDescription => "Renamed scenario";
        public PermissionEnum RequiredPermission => PermissionEnum.EditScenario;
    }
}
