namespace Evvovik.Discovery.DTO
{
    /// <summary>
    /// A service registered in the discovery configuration.
    /// </summary>
    public class ServiceRegistrationInfo
    {
        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the hardware fingerprint of the machine the service runs on.
        /// </summary>
        public string HardwareFingerprint { get; set; }

        /// <summary>
        /// Gets or sets the base URL where the service answers.
        /// </summary>
        public string Url { get; set; }
    }
}
