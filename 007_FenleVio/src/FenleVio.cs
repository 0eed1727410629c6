/*
 * Defines plain data-transfer shapes for run-replication records that DataContractSerializer can
 * carry between service endpoints: resource and node-list dependencies and requirements, plus day
 * and general exceptions. The classes hold no logic, call nothing and share no state. Every
 * property is an unvalidated auto-property, so any checking falls to the code that fills or reads
 * them.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace FenleVio
{
    /// <summary>
    /// Under DataContract, only members marked DataMember are serialized, and their element names
    /// default to the property names, so renaming a property changes the contract that peers see.
    /// </summary>
    [DataContract]
    public class RunReplicationResourceAllocationDependency
    {
        [DataMember]
        public string ResourceOrListName { get; set; }

        [DataMember]
        public string CandidateEntity { get; set; }

        [DataMember]
        public string FollowsEntity { get; set; }

        /// <summary>
        /// This is a plain int with no range check, so zero or negative counts pass through
        /// serialization unchanged.
        /// </summary>
        [DataMember]
        public int PriorUsageCount { get; set; }

        [DataMember]
        public string SeizeLocation { get; set; }
    }

    [DataContract]
    public class RunReplicationResourceListRequirement
    {
        [DataMember]
        public string CandidateEntity { get; set; }

        [DataMember]
        public string ResourceList { get; set; }

        [DataMember]
        public string RequiredResource { get; set; }

        [DataMember]
        public string SeizeLocation { get; set; }
    }

    [DataContract]
    public class RunReplicationNodeListRoutingDependency
    {
        [DataMember]
        public string NodeList { get; set; }

        [DataMember]
        public string CandidateEntity { get; set; }

        [DataMember]
        public string FollowsEntity { get; set; }

        [DataMember]
        public int PriorUsageCount { get; set; }

        [DataMember]
        public string RoutingGroup { get; set; }
    }

    [DataContract]
    public class RunReplicationNodeListRequirement
    {
        [DataMember]
        public string NodeList { get; set; }

        [DataMember]
        public string CandidateEntity { get; set; }

        [DataMember]
        public string RequiredNode { get; set; }

        [DataMember]
        public string RoutingGroup { get; set; }
    }

    [DataContract]
    public class RunReplicationDayException
    {
        [DataMember]
        public string ResourceName { get; set; }

        /// <summary>
        /// DataContractSerializer keeps a DateTime's Kind along with its value, so Date, and Start
        /// and End below, should use a consistent Kind.
        /// </summary>
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string DayPattern { get; set; }
    }

    [DataContract]
    public class RunReplicationGeneralException
    {
        [DataMember]
        public string ResourceName { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// This value is carried as a string, so serialization never parses or checks it as a
        /// number.
        /// </summary>
        [DataMember]
        public string CostMultiplier { get; set; }
    }
}
