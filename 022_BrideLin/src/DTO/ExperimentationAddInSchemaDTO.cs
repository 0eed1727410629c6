/*
 * Ties an add-in's Guid and name to its parameter schema.
 */
using System;

namespace BrideLin.DTO
{

    public class ExperimentationAddInSchemaDTO
    {
        public Guid UniqueID { get; set; }
        public string Name { get; set; }
        public ExperimentAddInSchemaDTO Schema { get; set; }
    }
}
