namespace ResponseToolkitLib
{
    /// <summary>
    /// Defines the class for the SAFE login request data
    /// </summary>
    public class SAFELoginRequest
    {
        /// <summary>
        /// The SAFE account name to use
        /// </summary>
        public string SafeName { get; set; }
        /// <summary>
        /// The username associated with the Access Key
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// The passphrase that protects the Access Key
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// The file path to the SAFE Access Key
        /// </summary>
        public string SafeKeyPath { get; set; }
        /// <summary>
        /// The file path to the User Access Key
        /// </summary>
        public string UserKeyPath { get; set; }
        /// <summary>
        /// The IP address of the SAFE server
        /// </summary>
        public string SafeIp { get; set; }

        /// <summary>
        /// Constructor for the SAFE login request
        /// </summary>
        public SAFELoginRequest() { }

        /// <summary>
        /// Constructor for the SAFE login request
        /// </summary>
        /// <param name="SafeName">The SAFE account name to use</param>
        /// <param name="UserName">The username associated with the Access Key</param>
        public SAFELoginRequest(string SafeName, string UserName)
        {
            // The parameters have the same names as the properties, so this. is required. Without
            // it each parameter would be assigned to itself and the properties would stay null.
            // Password, key paths and SafeIp are not set here and stay null until assigned.
            this.SafeName = SafeName;
            this.UserName = UserName;
        }
    }
}
