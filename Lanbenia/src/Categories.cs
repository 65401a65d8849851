namespace Lanbenia
{
    /// <summary>Categories used in organizing arguments in the visual designer.</summary>
    ///
    internal static class Categories
    {
        /// <summary>Categories for organizing credentials.</summary>
        public const string Credentials = "1. Lanbenia Credentials";

        /// <summary>Categories for organizing the upload.</summary>
        public const string Upload = "2. Binaries Directory Filepath";

        /// <summary>Categories for organizing agent parameters.</summary>
        public const string BuildDefinition = "3. Build Definition Arguments";

        /// <summary>Categories for organizing proxy parameters.</summary>
        public const string ProxySettings = "4. Proxy Settings";

        /// <summary>Categories for organizing miscellaneous variables.</summary>
        public const string Lanbenia = "#900 Lanbenia";
    }
}
