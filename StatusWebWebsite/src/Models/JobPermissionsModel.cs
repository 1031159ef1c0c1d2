/*
 * Carries a job identifier and two flags saying whether starting and stopping that job are
 * allowed, serialized as a data contract.
 */
using System;

using System.Runtime.Serialization;

namespace StatusWebWebsite.Models
{
    [DataContract]
    public class JobPermissionsModel
    {
        [DataMember]
        public String Id { get; set; }
        [DataMember]
        public Boolean CanStart { get; set; }
        [DataMember]
        public Boolean CanStop { get; set; }
    }
}
