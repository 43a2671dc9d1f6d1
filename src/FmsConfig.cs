namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Settings an FMS is built from.
    /// </summary>
    public class FmsConfig
    {
        public FmsMode Mode { get; set; }

        public string ManifestUrl { get; set; }

        /// <summary>
        /// Timeout of each manifest request.
        /// </summary>
        public int TimeoutSeconds { get; set; } = 30;

        /// <summary>
        /// Retries after a failed manifest request.
        /// </summary>
        public int RetryLimit { get; set; }
    }
}
