/*
 * Request body to configure a service instance in a circle.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class ConfigureServiceRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="serviceId")]
        public int? ServiceId { get; set; }

        [DataMember(Name="instanceName")]
        public string InstanceName { get; set; }

        /// <summary>
        /// Settings travel as a JSON string nested in the body, so Json.NET escapes its quotes.
        /// </summary>
        [DataMember(Name="serviceConfigurationJson")]
        public string ServiceConfigurationJson { get; set; }
    }
}
