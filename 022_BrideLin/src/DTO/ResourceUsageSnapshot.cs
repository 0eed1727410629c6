/*
 * Captures one sample of resource use: memory sizes, the number of cores available, and CPU time
 * available and used. It also records when the sample was taken and when it was created, and both
 * timestamps are expected in UTC.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ResourceUsageSnapshot
    {
        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime TimestampInUTC { get; set; }

        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime CreationTimestampInUTC { get; set; }

        [Required]
        public double SystemMemorySize { get; set; }

        [Required]
        public double PrivateMemorySize { get; set; }

        [Required]
        public double VirtualMemorySize { get; set; }

        [Required]
        public double WorkingSetSize { get; set; }

        [Required]
        public int NumberOfCoresAvailable { get; set; }

        [Required]
        public double CPUTimeAvailable { get; set; }

        [Required]
        public double CPUTimeUsed { get; set; }
    }
}
