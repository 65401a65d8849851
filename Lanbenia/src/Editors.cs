namespace Lanbenia
{
    /// <summary>Defines the default editors for the task.</summary>
    ///
    internal static class Editors
    {
        /// <summary>The build number format editor.</summary>
        public const string BuildNumberFormatEditor = "Microsoft.TeamFoundation.Build.Controls.BuildNumberFormatEditor, Microsoft.TeamFoundation.Build.Controls";
    }
}
