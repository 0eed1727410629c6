/*
 * Describes a replication runner by name, with its total run slots and a description for each
 * slot.
 */
namespace BrideLin.DTO
{
    public class ReplicationRunnerDetailDTO
    {
        public string Name { get; set; }

        public int TotalRunSlots { get; set; }

        public ReplicationRunnerSlotDetailDTO[] SlotDetails { get; set; }

    }

    public class ReplicationRunnerSlotDetailDTO
    {
        public string Description { get; set; }

    }
}
