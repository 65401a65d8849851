namespace Lanbenia
{
    /// <summary>Custom descriptions for properties with attributes.</summary>
    ///
    internal static class Descriptions
    {
        /// <summary>Description used for ApplicationName property.</summary>
        public const string ApplicationName = "Enter the name of the application.  This can be an application that already exists on the Lanbenia Platform, or a new one that TFS creates.";
        
        /// <summary>Description used for CreateApplication property.</summary>
        public const string CreateApplication = "True to create a new application if a matching application is not found on the Lanbenia Platform.";
        
        /// <summary>Description used for BusinessCriticality property.</summary>
        public const string BusinessCriticality = "Enter the business criticality for the application.";
        
        /// <summary>Description used for SandboxName property.</summary>
        public const string SandboxName = "Enter the name of the sandbox.  This can be a sandbox that already exists on the Lanbenia Platform, or a new one that TFS creates.";
        
        /// <summary>Description used for CreateSandbox property.</summary>
        public const string CreateSandbox = "True to create a new sandbox if a sandbox name is provided and a matching sandbox is not found on the Lanbenia Platform.";
        
        /// <summary>Description used for ScanName property.</summary>
        public const string ScanName = "The name of the scan request.";
        
        /// <summary>Description used for Filepath property.</summary>
        public const string Filepath = "Determine the filepath of the directory or directories containing the files to upload for scanning.  Default value: \"{BinariesDirectory}\". The folderpath of the directory containing the build's \"bin\" directory can be obtained using the \"GetBuildDirectory\" activity.";

        /// <summary>Description used for CredentialsType property.</summary>
        public const string CredentialsType = "Enter the Lanbenia user credentials type.";

        /// <summary>Description used for Username property.</summary>
        public const string Username = "Enter your Lanbenia user credentials for all build requests.";

        /// <summary>Description used for Password property.</summary>
        public const string Password = "Enter your Lanbenia user credentials for all build requests.";

        /// <summary>Description used for ProxyHost property.</summary>
        public const string ProxyHost = "Enter the proxy host.";

        /// <summary>Description used for ProxyPort property.</summary>
        public const string ProxyPort = "Enter the port number if the proxy host has a port.";

        /// <summary>Description used for ProxyUsername property.</summary>
        public const string ProxyUsername = "If the proxy server is password protected, enter your username and password in the Username and Password fields.";

        /// <summary>Description used for ProxyPassword property.</summary>
        public const string ProxyPassword = "If the proxy server is password protected, enter your username and password in the Username and Password fields.";

        /// <summary>Description used for Activity.</summary>
        public const string Activity = "Upload and Scan with Lanbenia";
    }
}
