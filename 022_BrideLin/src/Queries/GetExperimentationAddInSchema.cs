/*
 * Query for an experimentation add-in's schema, identified by its Guid, in the context of one
 * experiment.
 */
using BrideLin.DTO;
using System;

namespace BrideLin.Queries
{
    public class GetExperimentationAddInSchema : IQuery<ExperimentationAddInSchemaDTO>
	{
		public Guid UniqueID { get; set; }

		public int ExperimentId { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentationAddInSchema;
	}
}
