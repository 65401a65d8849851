namespace Lanbenia
{
    /// <summary>Enumeration identifying credentials type names.</summary>
    ///
    internal static class CredentialsType
    {
        /// <summary>Identifies the credentials type 'Username'.</summary>
        public const string User = "Username";

        /// <summary>Identifies the credentials type 'Password'.</summary>
        public const string Pass = "Password";

        /// <summary>Identifies the credentials type 'ID'.</summary>
        public const string ID = "ID";

        /// <summary>Identifies the credentials type 'Key'.</summary>
        public const string Key = "Key";

        /// <summary>Identifies the credentials type 'Username and Password'.</summary>
        public const string UserPass = User + "/" + Pass;

        /// <summary>Identifies the credentials type 'ID and Key'.</summary>
        public const string IDKey = ID + "/" + Key;
    }
}
