/*
 * Query object carrying a PlanNameId, typed as IQuery<TallyObservationRecordDTO>, that reports the
 * permission it requires.
 */
using BrideLin;
using BrideLin.DTO;
using GalteZa;
using Dorvetec.DorvetecEnums;

namespace BrideLin.Queries
{
    public class GetPublishedPlanResultsTallyObservationLog : IQuery<TallyObservationRecordDTO>, IQuery
    {
        public string PlanNameId { get; set; }

        /// <summary>
        /// Same permission for every instance, whatever PlanNameId holds.
        /// </summary>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
    }
}
