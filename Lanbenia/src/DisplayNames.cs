namespace Lanbenia
{
	/// <summary>Custom display names for properties with attributes.</summary>
	///
    internal static class DisplayNames
	{
		/// <summary>Display name used for ApplicationName property.</summary>
        public const string ApplicationName = "1. Application Name";

        /// <summary>Display name used for CreateApplication property.</summary>
        public const string CreateApplication = "2. Create Application";

        /// <summary>Display name used for BusinessCriticality property.</summary>
        public const string BusinessCriticality = "3. Business Criticality";

        /// <summary>Display name used for SandboxName property.</summary>
        public const string SandboxName = "4. Sandbox Name";

        /// <summary>Display name used for CreateSandbox property.</summary>
        public const string CreateSandbox = "5. Create Sandbox";

        /// <summary>Display name used for ScanName property.</summary>
        public const string ScanName = "6. Scan Name";

        /// <summary>Display name used for Filepath property.</summary>
        public const string Filepath = "1. Filepath";

        /// <summary>Display name used for CredentialsType property.</summary>
        public const string CredentialsType = "1. Type";

        /// <summary>Display name used for Username property.</summary>
        public const string Username = "2. Username";

        /// <summary>Display name used for Password property.</summary>
        public const string Password = "3. Password";

        /// <summary>Display name used for ID property.</summary>
        public const string ID = "2. ID";

        /// <summary>Display name used for Key property.</summary>
        public const string Key = "3. Key";

        /// <summary>Display name used for ProxyHost property.</summary>
        public const string ProxyHost = "1. Proxy Host";

        /// <summary>Display name used for ProxyPort property.</summary>
        public const string ProxyPort = "2. Proxy Port";

        /// <summary>Display name used for ProxyUsername property.</summary>
        public const string ProxyUsername = "3. Proxy Username";

        /// <summary>Display name used for ProxyPassword property.</summary>
        public const string ProxyPassword = "4. Proxy Password";
        
        /// <summary>Display name used for Activity.</summary>
        public const string Activity = "Upload and Scan with Lanbenia";
    }
}
