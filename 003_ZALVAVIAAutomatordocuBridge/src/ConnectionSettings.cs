namespace ZALVAVIA.Automator.docuBridge
{
    /// <summary>
    /// Holds connection parameters.
    /// </summary>
    public class ConnectionSettings
    {
        /// <summary>
        /// Base address override.
        /// </summary>
        public string BaseAddressOverride
        {
            // Left null unless set.
            get; set;
            
        }

        /// <summary>
        /// User name for logging in.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// User id for logging in.
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// Password for logging in.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Session System User.
        /// </summary>
        public ConnectMode Mode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSettings"/> class.
        /// </summary>
        public ConnectionSettings()
        {
            // User mode is the default; Service mode must be set on purpose.
            Mode = ConnectMode.User;
        }
    }

    /// <summary>
    /// Represents the context when the session is created.
    /// </summary>
    public enum ConnectMode
    {
        /// <summary>
        /// A regular user session.
        /// </summary>
        User,

        /// <summary>
        /// The Service user.
        /// </summary>
        Service,

        /// <summary>
        /// Local connection only, for when the service server may not be available.
        /// </summary>
        ForcedLocal
    }
}
