using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details on Data Table Bindings
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetTableBindings : IQuery<TableBindings>
    {
        /// <summary>
        /// (Required) Filter the binding details down to the model with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int ModelId { get; set; }

        /// <summary>
        /// (Optional) Filter the binding details down to the model table with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? TableId { get; set; }

        /// <summary>
        /// (Optional) Filter the binding details down to only bindings of this type.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? BindingType { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioActiveTableBindings; // This user can modify bindings
    }
}
